/*
 * Internal contract for saving a loaded container and exposing its header.
 */
using libFFWP.Container;
using libFFWP.Image;

namespace libFFWP
{
    internal interface ILibFFWP
    {
        void SaveFFWP(string strFileName);

        cFFWPContainerMeta pContainerMeta { get;  }       
    }
}

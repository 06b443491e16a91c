using libFFWP.Container;

namespace libFFWP.Example
{
    /// <summary>
    /// Decodes the package named by the first argument and prints what was read.
    /// </summary>
    internal class Program
    {
        private static void Main(string[] args)
        {
            cFFWPContainer pContainer = cFFWPContainer.GenerateFFWPFromFile(args[0]);

            pContainer.PrintDecodedContainerMeta();
        }
    }
}

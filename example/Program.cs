using libFFWP.Container;

namespace libFFWP.Example
{
    /// <summary>
    /// Decodes the package named by the first argument and prints what was read; with a second
    /// argument, saves the package read to that path.
    /// </summary>
    internal class Program
    {
        private static void Main(string[] args)
        {
            cFFWPContainer pContainer = cFFWPContainer.GenerateFFWPFromFile(args[0]);

            pContainer.PrintDecodedContainerMeta();

            if (args.Length > 1)
                new cLibFFWP(args[0]).SaveFFWP(args[1]);
        }
    }
}

// Stand-in for DHI.DHIfl: the release key that names the tools' folder variable, and the base
// class the licence wrapper constructs to load the native libraries.
namespace DHI.DHIfl
{
    public static class DHIRegistry
    {
        /// <summary>
        /// The release the engine asks the licence for; Calculator reads DHI_MIKE_2017 from it.
        /// </summary>
        public static string GetRootKey()
        {
            return @"DHI\2017";
        }
    }

    public class DHIImportBase
    {
    }
}

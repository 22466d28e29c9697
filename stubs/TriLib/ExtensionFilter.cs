// Stand-in for TriLib's StandaloneFileBrowser, written for this project: a file-type filter of
// a file dialog.
namespace TriLibCore.SFB
{
    public struct ExtensionFilter
    {
        public string Name;

        public ExtensionFilter(string filterName, params string[] filterExtensions)
        {
            Name = filterName;
        }
    }
}

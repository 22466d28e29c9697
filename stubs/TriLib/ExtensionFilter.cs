// Stand-in for TriLib's StandaloneFileBrowser, written for this project: a file-type filter of
// a file dialog; the stand-in dialog takes its answer from the console, so it keeps nothing.
namespace TriLibCore.SFB
{
    public struct ExtensionFilter
    {
        public ExtensionFilter(string filterName, params string[] filterExtensions)
        {
        }
    }
}

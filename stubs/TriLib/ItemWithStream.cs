// Stand-in for TriLib's StandaloneFileBrowser, written for this project: one picked file or
// folder; Name is its path.
namespace TriLibCore.SFB
{
    public class ItemWithStream
    {
        public string Name { get; set; }
    }
}

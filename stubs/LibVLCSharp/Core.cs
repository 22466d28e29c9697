// Stand-in for LibVLCSharp's Core, written for this project: there is no native libvlc to load,
// so any path is accepted.
namespace LibVLCSharp
{
    public static class Core
    {
        public static void Initialize(string libvlcDirectoryPath = null)
        {
        }
    }
}

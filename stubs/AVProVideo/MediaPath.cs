// Stand-in for the AVPro Video plug-in's MediaPath and MediaPathType, written for this project:
// the path (or URL) a MediaPlayer opens.
namespace RenderHeads.Media.AVProVideo
{
    public enum MediaPathType
    {
        AbsolutePathOrURL
    }

    public class MediaPath
    {
        public MediaPath(string path, MediaPathType pathType)
        {
            Path = path;
        }

        public string Path { get; private set; }

        public override string ToString()
        {
            return Path;
        }
    }
}

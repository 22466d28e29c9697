// Stand-in for LibVLCSharp's Media, written for this project: a local file named by a path or a
// file:// URL (the stand-in plays nothing else).
using StandIns;

namespace LibVLCSharp
{
    public enum FromType
    {
        FromPath,
        FromLocation
    }

    public class Media
    {
        public Media(LibVLC libVLC, string mrl, FromType type = FromType.FromPath)
        {
            Mrl = mrl;
            Type = type;
            LocalPath = type == FromType.FromPath ? mrl : MediaProbe.ToLocalPath(mrl);
        }

        internal string Mrl { get; private set; }

        internal FromType Type { get; private set; }

        // Null for a URL that is not a local file.
        internal string LocalPath { get; private set; }
    }
}

using System;
using System.Collections.Generic;

namespace VideoRack
{
    /// <summary>
    /// A media library folder and the media found in it, in sorted file order.
    /// </summary>
    [Serializable]
    public class MediaLibraryData
    {
        public MediaLibraryData()
        {
            DirectoryPath = string.Empty;
            Medias = new List<MediaData>();
        }

        public string DirectoryPath { get; set; }

        public List<MediaData> Medias { get; set; }
    }
}

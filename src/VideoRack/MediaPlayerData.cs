/*
 * Holds a player module's playlist, its selected, playing and cued clip, and its playlist options,
 * and notifies listeners through MediaPlayerDataEvent. The three notifying setters raise the event
 * on every assignment, even when the new value equals the old one. The event is raised
 * synchronously, after the field has been stored. XmlInclude lets ModuleData.MediaPlayer be saved
 * as any of the three player subclasses. Members marked XmlIgnore are runtime state and are not
 * written to the project file.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace VideoRack
{
    /// <summary>
    /// Playlist and player state shared by the player modules. Setting ClipSelected, ClipPlaying
    /// or ClipCued raises MediaPlayerDataEvent.
    /// </summary>
    [Serializable]
    [XmlInclude(typeof(MediaPlayerDataRenderHeads))]
    [XmlInclude(typeof(MediaPlayerDataVlc))]
    [XmlInclude(typeof(MediaPlayerDataHyperdeck))]
    public abstract class MediaPlayerData
    {
        public enum MediaPlayerDataEventType
        {
            ClipSelectedChanged,
            ClipPlayingChanged,
            ClipCuedChanged,
            /// <summary>
            /// No setter here raises NewPlaylist; it reaches listeners only through the public
            /// OnMediaPlayerDataEvent.
            /// </summary>
            NewPlaylist
        }

        public class MediaPlayerDataEventArgs : EventArgs
        {
            public MediaPlayerDataEventArgs(MediaPlayerDataEventType mediaPlayerDataEventType)
            {
                MediaPlayerDataEventType = mediaPlayerDataEventType;
            }

            public MediaPlayerDataEventType MediaPlayerDataEventType { get; }
        }

        /// <summary>
        /// Static, so XmlSerializer does not write it, and one value is shared by every player
        /// instance.
        /// </summary>
        public static string PlaylistFileExtension = ".vvbplst";

        private List<ClipData> _playList;
        private ClipData _clipSelected;
        private ClipData _clipPlaying;
        private bool _clipCued;

        /// <summary>
        /// Handlers run inside the setter that raised them, so a handler that throws reaches that
        /// setter's caller after the field has already changed.
        /// </summary>
        public event EventHandler<MediaPlayerDataEventArgs> MediaPlayerDataEvent;

        protected MediaPlayerData()
        {
            // Starts as an empty list, and the PlayList setter drops null, so the getter never
            // returns null.
            _playList = new List<ClipData>();
            _clipSelected = null;
            _clipPlaying = null;
            _clipCued = false;
            CueMode = false;
            PlaylistLoop = false;
            PlaylistAutoCueNext = false;
            PlaylistAutoCueNextDelay = 0;
            PlaylistAutoStartEnable = false;
            PlaylistDuration = 0f;
            LastPlaylistName = string.Empty;
            LastPlaylistPath = string.Empty;
            LastClipPath = string.Empty;
            // Both positions are XmlIgnore, so a loaded player starts them at 0 from this
            // constructor.
            clipPlayingStartPositionInPlaylist = 0f;
            currentPosition = 0f;
        }

        /// <summary>
        /// A null list is ignored, so a failed playlist load keeps the current one. Raises no event.
        /// </summary>
        public List<ClipData> PlayList
        {
            get { return _playList; }
            set
            {
                if (value != null)
                {
                    _playList = value;
                }
            }
        }

        public ClipData ClipSelected
        {
            get { return _clipSelected; }
            set
            {
                _clipSelected = value;
                OnMediaPlayerDataEvent(new MediaPlayerDataEventArgs(MediaPlayerDataEventType.ClipSelectedChanged));
            }
        }

        public ClipData ClipPlaying
        {
            get { return _clipPlaying; }
            set
            {
                _clipPlaying = value;
                OnMediaPlayerDataEvent(new MediaPlayerDataEventArgs(MediaPlayerDataEventType.ClipPlayingChanged));
            }
        }

        /// <summary>
        /// Not saved, so a loaded player is never cued until something sets this again.
        /// </summary>
        [XmlIgnore]
        public bool ClipCued
        {
            get { return _clipCued; }
            set
            {
                _clipCued = value;
                OnMediaPlayerDataEvent(new MediaPlayerDataEventArgs(MediaPlayerDataEventType.ClipCuedChanged));
            }
        }

        public bool CueMode { get; set; }

        public bool PlaylistLoop { get; set; }

        public bool PlaylistAutoCueNext { get; set; }

        // Seconds.
        public int PlaylistAutoCueNextDelay { get; set; }

        public bool PlaylistAutoStartEnable { get; set; }

        // Seconds, sum of (Out - In) of the playlist.
        public float PlaylistDuration { get; set; }

        public string LastPlaylistName { get; set; }

        public string LastPlaylistPath { get; set; }

        public string LastClipPath { get; set; }

        [XmlIgnore]
        public float clipPlayingStartPositionInPlaylist { get; set; }

        [XmlIgnore]
        public float currentPosition { get; set; }

        /// <summary>
        /// Public, so code outside the setters can raise any event type, including NewPlaylist.
        /// </summary>
        public void OnMediaPlayerDataEvent(MediaPlayerDataEventArgs args)
        {
            MediaPlayerDataEvent?.Invoke(this, args);
        }
    }
}

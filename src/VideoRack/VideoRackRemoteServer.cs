/*
 * Receives the client's text commands through an AsyncServer and turns each line into an event.
 * ProcessLine handles lines under _lock and drops those from a listener that is no longer current.
 * Outside a block it acts on a transport, preset or clear command; after "edit list" it collects
 * clips in _editListBlock until an empty line, which publishes the block as EditList.
 * ParseEditListLine fills the clip started by the latest "clip id" line and reports bad lines
 * through LastError without ending the block. OnAsyncServerEvent maps the listener's state onto
 * ConnectionState, and StartServer and StopServer swap _asyncServer under the same lock.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using SocketUtilities;

namespace VideoRack
{
    /// <summary>
    /// Server side of the rack-to-rack remote protocol (see VideoRackRemoteClient): text lines, one
    /// command a line, the edit list as a block ended by an empty line. Events may be raised on
    /// socket threads; LastError, Message and EditList keep their value until replaced.
    /// </summary>
    public class VideoRackRemoteServer
    {
        /// <summary>
        /// The args carry the event type, transport command, index and timecode; everything else is
        /// read from LastError, Message and EditList.
        /// </summary>
        public event EventHandler<VideoRackRemoteServerEventArgs> VideoRackRemoteServerEvent;

        public class VideoRackRemoteServerEventArgs : EventArgs
        {
            public enum VideoRackRemoteServerEventTypes
            {
                ConnectionStateChanged,
                Error,
                Message,
                TransportCommand,
                RecallPreset,
                NewEditList,
                ClearPlaylist,
            }

            public VideoRackRemoteServerEventTypes VideoRackRemoteServerEventType { get; private set; }
            /// <summary>
            /// Set only by the transport constructor; Index is set only by the (type, index)
            /// constructor, which RecallPreset uses.
            /// </summary>
            public TransportCommand TransportCommand { get; private set; }
            public int Index { get; private set; }
            /// <summary>
            /// The timecode sent with Record; null when none was sent.
            /// </summary>
            public string TimecodePreset { get; private set; }

            public VideoRackRemoteServerEventArgs(VideoRackRemoteServerEventTypes videoRackRemoteServerEventType)
            {
                VideoRackRemoteServerEventType = videoRackRemoteServerEventType;
            }

            public VideoRackRemoteServerEventArgs(TransportCommand transportCommand, string timecodePreset)
            {
                VideoRackRemoteServerEventType = VideoRackRemoteServerEventTypes.TransportCommand;
                TransportCommand = transportCommand;
                TimecodePreset = timecodePreset;
            }

            public VideoRackRemoteServerEventArgs(VideoRackRemoteServerEventTypes videoRackRemoteServerEventType, int index)
            {
                VideoRackRemoteServerEventType = videoRackRemoteServerEventType;
                Index = index;
            }
        }

        public enum ConnectionStates
        {
            Disconnected,
            Connected,
            Error,
        }

        /// <summary>
        /// Must match the client's line terminator.
        /// </summary>
        const string _eol = "\n";
        /// <summary>
        /// Guards _asyncServer and _editListBlock; ProcessLine holds it for a whole line, so lines
        /// are parsed one at a time and their events are raised while it is held.
        /// </summary>
        readonly object _lock = new object();
        AsyncServer _asyncServer;
        ConnectionStates _connectionState;
        string _lastError;
        string _message;
        /// <summary>
        /// The last complete edit list; it starts empty and is replaced only by a finished block,
        /// so it is never null.
        /// </summary>
        List<ClipData> _editList;
        /// <summary>
        /// Non-null only between an "edit list" line and the empty line that ends it; meanwhile
        /// every line is read as a clip field, so transport keywords are not recognised.
        /// </summary>
        List<ClipData> _editListBlock;

        protected virtual void OnVideoRackRemoteServerEvent(VideoRackRemoteServerEventArgs args)
        {
            VideoRackRemoteServerEvent?.Invoke(this, args);
        }

        public ConnectionStates ConnectionState
        {
            get { return _connectionState; }
            private set
            {
                // Every assignment raises ConnectionStateChanged, even when the value is
                // unchanged.
                _connectionState = value;
                OnVideoRackRemoteServerEvent(new VideoRackRemoteServerEventArgs(VideoRackRemoteServerEventArgs.VideoRackRemoteServerEventTypes.ConnectionStateChanged));
            }
        }

        public string LastError
        {
            get { return _lastError; }
            private set
            {
                // Raises Error on every assignment, so each bad line produces its own event.
                _lastError = value;
                OnVideoRackRemoteServerEvent(new VideoRackRemoteServerEventArgs(VideoRackRemoteServerEventArgs.VideoRackRemoteServerEventTypes.Error));
            }
        }

        public string Message
        {
            get { return _message; }
            private set
            {
                _message = value;
                OnVideoRackRemoteServerEvent(new VideoRackRemoteServerEventArgs(VideoRackRemoteServerEventArgs.VideoRackRemoteServerEventTypes.Message));
            }
        }

        public List<ClipData> EditList
        {
            get { return _editList; }
            private set
            {
                // Raises NewEditList each time a block is completed, even an empty one.
                _editList = value;
                OnVideoRackRemoteServerEvent(new VideoRackRemoteServerEventArgs(VideoRackRemoteServerEventArgs.VideoRackRemoteServerEventTypes.NewEditList));
            }
        }

        public VideoRackRemoteServer()
        {
            _connectionState = ConnectionStates.Disconnected;
            _lastError = string.Empty;
            _message = string.Empty;
            _editList = new List<ClipData>();
        }

        /// <summary>
        /// Listens on the IPv4 address of that network adapter. A listener already running is
        /// stopped first, so calling it again replaces the previous one.
        /// </summary>
        public void StartServer(int networkCardIndex, int port)
        {
            // StopServer clears _asyncServer and, when a listener was running, raises
            // Disconnected.
            StopServer();

            AsyncServer asyncServer = new AsyncServer();
            asyncServer.AsyncServerEvent += OnAsyncServerEvent;
            lock (_lock)
            {
                _asyncServer = asyncServer;
                // A new listener starts outside any block, so an edit list left unfinished by the
                // previous connection is dropped.
                _editListBlock = null;
            }
            // The lambda captures this listener, so ProcessLine can tell its lines from those of a
            // later one.
            asyncServer.StartServer(networkCardIndex, port, (line) => ProcessLine(asyncServer, line), _eol);

            // A failed bind only raises an Error; the state then never became Listening.
            if (_connectionState != ConnectionStates.Connected && _asyncServer == asyncServer)
            {
                ConnectionState = ConnectionStates.Error;
            }
        }

        public void StopServer()
        {
            AsyncServer asyncServer;
            lock (_lock)
            {
                asyncServer = _asyncServer;
                _asyncServer = null;
            }
            if (asyncServer != null)
            {
                // Events of a listener that is no longer the current one are ignored.
                asyncServer.StopServer();
                // Raised whether or not the listener itself reported Stopped.
                ConnectionState = ConnectionStates.Disconnected;
            }
        }

        void OnAsyncServerEvent(object sender, AsyncServer.AsyncServerEventArgs args)
        {
            if (sender != _asyncServer)
            {
                return;
            }

            switch (args.AsyncServerEventType)
            {
                case AsyncServer.AsyncServerEventArgs.AsyncServerEventTypes.Connection:
                    // An empty message marks a state change; a non-empty one is passed on as
                    // Message text.
                    if (string.IsNullOrEmpty(args.Message))
                    {
                        switch (((AsyncServer)sender).ConnectionState)
                        {
                            case AsyncServer.ConnectionStates.Listening:
                                ConnectionState = ConnectionStates.Connected;
                                break;
                            case AsyncServer.ConnectionStates.Stopped:
                                ConnectionState = ConnectionStates.Disconnected;
                                break;
                            // Any other listener state counts as Error.
                            default:
                                ConnectionState = ConnectionStates.Error;
                                break;
                        }
                    }
                    else
                    {
                        Message = args.Message;
                    }
                    break;
                case AsyncServer.AsyncServerEventArgs.AsyncServerEventTypes.Error:
                    // Only the first line of the error text is kept.
                    LastError = FirstLine(args.Message);
                    break;
            }
        }

        /// <summary>
        /// Called by the AsyncServer for each line received, eol included. Lines still arriving
        /// through a listener that was stopped or replaced are dropped.
        /// </summary>
        void ProcessLine(AsyncServer asyncServer, string line)
        {
            lock (_lock)
            {
                // The captured listener is compared with the current one inside the lock, so a
                // swap in StartServer or StopServer cannot happen halfway through a line.
                if (asyncServer != _asyncServer)
                {
                    return;
                }
                // Both "\n" and "\r\n" endings are removed, so the checks below see only content.
                line = line.TrimEnd('\n', '\r');

                if (_editListBlock != null)
                {
                    // Only a truly empty line ends the block; "   " goes to ParseEditListLine,
                    // where it is reported as an invalid line.
                    if (line.Length == 0)
                    {
                        // The block is detached before the setter raises NewEditList, so handlers
                        // already see it closed.
                        List<ClipData> editList = _editListBlock;
                        _editListBlock = null;
                        EditList = editList;
                    }
                    else
                    {
                        ParseEditListLine(line);
                    }
                    return;
                }

                // Outside a block, whitespace-only lines are skipped silently.
                if (line.Trim().Length == 0)
                {
                    return;
                }

                // SplitLine lower-cases the keyword, so "PLAY" and "Stop Record" match too.
                SplitLine(line, out string keyword, out string value);
                switch (keyword)
                {
                    case "play":
                        RaiseTransportCommand(TransportCommand.Play, null);
                        break;
                    case "pause":
                        RaiseTransportCommand(TransportCommand.Pause, null);
                        break;
                    case "stop":
                        RaiseTransportCommand(TransportCommand.Stop, null);
                        break;
                    case "rewind":
                        RaiseTransportCommand(TransportCommand.Rewind, null);
                        break;
                    case "previous":
                        RaiseTransportCommand(TransportCommand.Previous, null);
                        break;
                    case "next":
                        RaiseTransportCommand(TransportCommand.Next, null);
                        break;
                    case "record":
                        // "record: 01:00:00:00" gives the text after ": " as the preset; "record"
                        // and "record:" both give null.
                        RaiseTransportCommand(TransportCommand.Record, value.Length > 0 ? value : null);
                        break;
                    case "stop record":
                        RaiseTransportCommand(TransportCommand.StopRecord, null);
                        break;
                    case "recall preset":
                        // "recall preset: 2" gives Index 2, and any int, negative included, is
                        // passed on; "recall preset: two" sets LastError instead.
                        if (int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out int presetIndex))
                        {
                            OnVideoRackRemoteServerEvent(new VideoRackRemoteServerEventArgs(VideoRackRemoteServerEventArgs.VideoRackRemoteServerEventTypes.RecallPreset, presetIndex));
                        }
                        else
                        {
                            LastError = "Invalid preset: " + line;
                        }
                        break;
                    case "edit list":
                        // Any text after "edit list:" is ignored.
                        _editListBlock = new List<ClipData>();
                        break;
                    case "clear playlist":
                        OnVideoRackRemoteServerEvent(new VideoRackRemoteServerEventArgs(VideoRackRemoteServerEventArgs.VideoRackRemoteServerEventTypes.ClearPlaylist));
                        break;
                    default:
                        // The whole line, not just the keyword, goes into the error text.
                        LastError = "Unknown command: " + line;
                        break;
                }
            }
        }

        void RaiseTransportCommand(TransportCommand transportCommand, string timecodePreset)
        {
            OnVideoRackRemoteServerEvent(new VideoRackRemoteServerEventArgs(transportCommand, timecodePreset));
        }

        /// <summary>
        /// "clip id" starts a clip; the other lines set a field of the last clip started.
        /// </summary>
        void ParseEditListLine(string line)
        {
            SplitLine(line, out string keyword, out string value);

            if (keyword == "clip id")
            {
                ClipData newClip = new ClipData();
                // Every clip gets a MediaData, so the "media library index" line can set it
                // without a null check.
                newClip.Media = new MediaData();
                if (int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out int id))
                {
                    newClip.Id = id;
                }
                else
                {
                    // The clip is still added with its default Id, so the field lines that follow
                    // attach to it and not to the previous clip.
                    LastError = "Invalid edit list line: " + line;
                }
                _editListBlock.Add(newClip);
                return;
            }

            // Field lines before any "clip id" are reported and dropped.
            if (_editListBlock.Count == 0)
            {
                LastError = "Edit list line before any clip id: " + line;
                return;
            }

            ClipData clip = _editListBlock[_editListBlock.Count - 1];
            bool valid = true;
            switch (keyword)
            {
                case "name":
                    clip.Name = value;
                    break;
                case "in":
                    // On a failed parse, float.TryParse yields 0 and In is still set to it; "out"
                    // and "next clip index" do the same, while "end mode" and "volume" keep their
                    // previous value.
                    valid = TryParseFloat(value, out float clipIn);
                    clip.In = clipIn;
                    break;
                case "out":
                    valid = TryParseFloat(value, out float clipOut);
                    clip.Out = clipOut;
                    break;
                case "end mode":
                    // Matches case-insensitively, so "loop" fits a Loop member; IsDefined rejects
                    // numeric text such as "7" that TryParse accepts without a matching member.
                    valid = Enum.TryParse(value, true, out ClipData.EndModes endMode) && Enum.IsDefined(endMode);
                    if (valid)
                    {
                        clip.EndMode = endMode;
                    }
                    break;
                case "next clip index":
                    valid = int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out int nextClipIndex);
                    clip.NextClipIndex = nextClipIndex;
                    break;
                case "volume":
                    valid = TryParseFloat(value, out float volume);
                    if (valid)
                    {
                        clip.Volume = volume;
                    }
                    break;
                case "media library index":
                    valid = int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out int mediaLibraryIndex);
                    // A bad index stores -1, the same value the client sends for a clip without
                    // media.
                    clip.Media.MediaLibraryIndex = valid ? mediaLibraryIndex : -1;
                    break;
                default:
                    // An unknown keyword inside a block is reported but does not end the block.
                    valid = false;
                    break;
            }
            if (!valid)
            {
                LastError = "Invalid edit list line: " + line;
            }
        }

        /// <summary>
        /// "keyword: value" → lower-case keyword and the value without the one space after the colon.
        /// </summary>
        static void SplitLine(string line, out string keyword, out string value)
        {
            // Only the first colon splits the line, so "name: a:b" gives keyword "name" and value
            // "a:b".
            int colon = line.IndexOf(':');
            if (colon < 0)
            {
                // A line without a colon, such as "play", is all keyword with an empty value.
                keyword = line.Trim().ToLowerInvariant();
                value = string.Empty;
                return;
            }
            keyword = line.Substring(0, colon).Trim().ToLowerInvariant();
            value = line.Substring(colon + 1);
            // Only one space is removed, so other spacing in the value is kept: "name:  x" gives "
            // x".
            if (value.StartsWith(" "))
            {
                value = value.Substring(1);
            }
        }

        static bool TryParseFloat(string value, out float result)
        {
            // Trimmed, then parsed with the invariant culture, so "1.5" parses on any machine and
            // "1,5" fails.
            return float.TryParse(value.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out result);
        }

        static string FirstLine(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return string.Empty;
            }
            // Returns the text before the first CR or LF.
            int end = text.IndexOfAny(new[] { '\r', '\n' });
            return end < 0 ? text : text.Substring(0, end);
        }
    }
}

/*
 * Sends remote-control commands to the server as text lines, each ended by "\n", and sends the
 * edit list as a block of lines closed by an empty line. Connect creates an AsyncClient under
 * _lock and stores it in _asyncClient. Disconnect, or a report that the connection dropped, clears
 * that field again, so a non-null field means a connection is open or still opening. Every command
 * goes through Enqueue to that client, and an Error event is raised when there is none. Socket
 * events reach OnAsyncClientEvent, which maps them to ConnectionState changes and Error events,
 * while received lines become Message events through ProcessLine.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using SocketUtilities;

namespace VideoRack
{
    /// <summary>
    /// Client side of the rack-to-rack remote protocol: sends the commands read by
    /// VideoRackRemoteServer. Events may be raised on socket threads; LastError and Message keep
    /// their value until the caller replaces them.
    /// </summary>
    public class VideoRackRemoteClient
    {
        /// <summary>
        /// The args carry only the kind of event, so handlers read ConnectionState, LastError or
        /// Message from the sender.
        /// </summary>
        public event EventHandler<VideoRackRemoteClientEventArgs> VideoRackRemoteClientEvent;

        public class VideoRackRemoteClientEventArgs : EventArgs
        {
            public enum VideoRackRemoteClientEventTypes
            {
                ConnectionStateChanged,
                Error,
                Message,
            }

            public VideoRackRemoteClientEventTypes VideoRackRemoteClientEventType { get; private set; }

            public VideoRackRemoteClientEventArgs(VideoRackRemoteClientEventTypes videoRackRemoteClientEventType)
            {
                VideoRackRemoteClientEventType = videoRackRemoteClientEventType;
            }
        }

        public enum ConnectionStates
        {
            Disconnected,
            Connected,
        }

        /// <summary>
        /// Ends every command sent and is also passed to StartClient as the delimiter of received
        /// lines; it must match the server's _eol.
        /// </summary>
        const string _eol = "\n";
        /// <summary>
        /// Guards the read-and-swap of _asyncClient in Connect, in Disconnect and in the
        /// dropped-connection branch of OnAsyncClientEvent.
        /// </summary>
        readonly object _lock = new object();
        readonly string _address;
        readonly int _port;
        /// <summary>
        /// The current socket client, or null when none is open or opening; Connect starts a new
        /// one only while this is null.
        /// </summary>
        AsyncClient _asyncClient;
        ConnectionStates _connectionState;
        string _lastError;
        string _message;

        protected virtual void OnVideoRackRemoteClientEvent(VideoRackRemoteClientEventArgs args)
        {
            VideoRackRemoteClientEvent?.Invoke(this, args);
        }

        public ConnectionStates ConnectionState
        {
            get { return _connectionState; }
            private set
            {
                // Every assignment raises ConnectionStateChanged, whether or not the value
                // actually changed.
                _connectionState = value;
                OnVideoRackRemoteClientEvent(new VideoRackRemoteClientEventArgs(VideoRackRemoteClientEventArgs.VideoRackRemoteClientEventTypes.ConnectionStateChanged));
            }
        }

        /// <summary>
        /// Setting it raises no event (the UI clears it after display).
        /// </summary>
        public string LastError
        {
            get { return _lastError; }
            set { _lastError = value; }
        }

        public string Message
        {
            get { return _message; }
            set { _message = value; }
        }

        /// <summary>
        /// Only stores the endpoint; no socket is opened until Connect.
        /// </summary>
        public VideoRackRemoteClient(string address, int port)
        {
            _address = address;
            _port = port;
            _connectionState = ConnectionStates.Disconnected;
            _lastError = string.Empty;
            _message = string.Empty;
        }

        /// <summary>
        /// Connects to the address and port given at construction. Does nothing while a connection
        /// is open or being opened; callable again after Disconnect.
        /// </summary>
        public void Connect()
        {
            AsyncClient asyncClient;
            lock (_lock)
            {
                // The field is cleared only by Disconnect or by a disconnected state event, so
                // non-null means a connection is open or being opened.
                if (_asyncClient != null)
                {
                    return;
                }
                // A new AsyncClient each time: a late callback of the previous socket cannot reach
                // the new one.
                asyncClient = new AsyncClient();
                asyncClient.AsyncClientEvent += OnAsyncClientEvent;
                _asyncClient = asyncClient;
            }

            // StartClient runs after the lock is released, so _lock is held only for the
            // check-and-set of _asyncClient; ProcessLine receives each line the server sends.
            asyncClient.StartClient(_address, _port, ProcessLine, _eol);
        }

        public void Disconnect()
        {
            AsyncClient asyncClient;
            lock (_lock)
            {
                // Taking and clearing the field in one locked step means two concurrent calls
                // close the client only once, and later events from it count as stale in
                // OnAsyncClientEvent.
                asyncClient = _asyncClient;
                _asyncClient = null;
            }
            if (asyncClient == null)
            {
                return;
            }
            // Only an open socket is disconnected here; one still opening is handled by the
            // stale-client branch of OnAsyncClientEvent.
            if (asyncClient.ConnectionState == AsyncClient.ConnectionStates.Connected)
            {
                asyncClient.Disconnect();
            }
            // Raised even when the socket never finished opening, so listeners see Disconnected at
            // once.
            ConnectionState = ConnectionStates.Disconnected;
        }

        public void Reconnect()
        {
            // Disconnect clears _asyncClient first, so the null check in Connect passes and a
            // fresh AsyncClient is built.
            Disconnect();
            Connect();
        }

        public void Play()
        {
            // Each transport method sends one bare keyword line; the server lower-cases the
            // keyword before matching it.
            Send("play");
        }

        public void Pause()
        {
            Send("pause");
        }

        public void Stop()
        {
            Send("stop");
        }

        public void Rewind()
        {
            Send("rewind");
        }

        public void Previous()
        {
            Send("previous");
        }

        public void Next()
        {
            Send("next");
        }

        public void Record(string timecodePreset)
        {
            // A null or blank preset sends plain "record", which the server passes on with a null
            // TimecodePreset; " 01:00:00:00 " becomes "record: 01:00:00:00".
            if (string.IsNullOrWhiteSpace(timecodePreset))
            {
                Send("record");
            }
            else
            {
                // OneLine turns line breaks into spaces, so the preset cannot end the command
                // early.
                Send("record: " + OneLine(timecodePreset).Trim());
            }
        }

        public void StopRecord()
        {
            Send("stop record");
        }

        public void RecallPreset(int presetIndex)
        {
            // The invariant culture gives plain digits and sign, matching the server's invariant
            // parse.
            Send("recall preset: " + presetIndex.ToString(CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// One block: "edit list:", then the lines of each clip, then an empty line.
        /// </summary>
        public void SendEditList(List<ClipData> editList)
        {
            // With one clip the block is "edit list:\n", eight field lines starting with "clip id:
            // ...\n", then "\n".
            StringBuilder command = new StringBuilder();
            command.Append("edit list:" + _eol);
            // A null list sends "edit list:" followed directly by the empty line, which the server
            // takes as an empty edit list.
            if (editList != null)
            {
                foreach (ClipData clip in editList)
                {
                    command.Append("clip id: " + clip.Id.ToString(CultureInfo.InvariantCulture) + _eol);
                    // A line break inside the name would end the field early, and an empty line
                    // would close the block, so the name is flattened.
                    command.Append("name: " + OneLine(clip.Name) + _eol);
                    command.Append("in: " + clip.In.ToString(CultureInfo.InvariantCulture) + _eol);
                    command.Append("out: " + clip.Out.ToString(CultureInfo.InvariantCulture) + _eol);
                    // The enum name in lower case; the server parses it case-insensitively.
                    command.Append("end mode: " + clip.EndMode.ToString().ToLowerInvariant() + _eol);
                    command.Append("next clip index: " + clip.NextClipIndex.ToString(CultureInfo.InvariantCulture) + _eol);
                    command.Append("volume: " + clip.Volume.ToString(CultureInfo.InvariantCulture) + _eol);
                    // A clip without media sends -1, the same value the server stores when this
                    // line fails to parse.
                    int mediaLibraryIndex = clip.Media != null ? clip.Media.MediaLibraryIndex : -1;
                    command.Append("media library index: " + mediaLibraryIndex.ToString(CultureInfo.InvariantCulture) + _eol);
                }
            }
            // The empty line closes the block on the server; without it the server keeps treating
            // later commands as edit list lines.
            command.Append(_eol);
            // Enqueue rather than Send, because the block already ends with its own _eol.
            Enqueue(command.ToString());
        }

        void Send(string command)
        {
            Enqueue(command + _eol);
        }

        void Enqueue(string command)
        {
            // Read once into a local so the null check and the call use the same client even if
            // Disconnect clears the field meanwhile.
            AsyncClient asyncClient = _asyncClient;
            if (asyncClient == null)
            {
                // Nothing is thrown; the failure shows only through LastError and an Error event.
                RaiseError("Client not connected");
                return;
            }
            // Low priority keeps the commands in the order they were given.
            asyncClient.EnqueueCommand(command, false);
        }

        void OnAsyncClientEvent(object sender, AsyncClient.AsyncClientEventArgs args)
        {
            AsyncClient asyncClient = (AsyncClient)sender;
            // Events from a client that Disconnect or a newer Connect replaced do not change this
            // object's state.
            if (asyncClient != _asyncClient)
            {
                // A connection that was dropped while it was being opened is closed when it opens.
                if (args.AsyncClientEventType == AsyncClient.AsyncClientEventArgs.AsyncClientEventTypes.ConnectionChangeState
                    && asyncClient.ConnectionState == AsyncClient.ConnectionStates.Connected)
                {
                    asyncClient.Disconnect();
                }
                return;
            }

            switch (args.AsyncClientEventType)
            {
                case AsyncClient.AsyncClientEventArgs.AsyncClientEventTypes.ConnectionChangeState:
                    if (asyncClient.ConnectionState == AsyncClient.ConnectionStates.Connected)
                    {
                        ConnectionState = ConnectionStates.Connected;
                    }
                    else
                    {
                        // Connection refused or closed by the server: Connect may start again.
                        lock (_lock)
                        {
                            // Checked again under the lock, because Disconnect followed by Connect
                            // may already have installed a new client, which must stay in place.
                            if (_asyncClient == asyncClient)
                            {
                                _asyncClient = null;
                            }
                        }
                        ConnectionState = ConnectionStates.Disconnected;
                    }
                    break;
                case AsyncClient.AsyncClientEventArgs.AsyncClientEventTypes.Error:
                    // Only the first line of the socket's error text is kept, so LastError stays a
                    // single line.
                    RaiseError(FirstLine(args.Message));
                    break;
            }
        }

        /// <summary>
        /// The server sends nothing in this protocol; any line it sends is passed on as a Message.
        /// </summary>
        void ProcessLine(string line)
        {
            // Strips the terminator that arrives with the line; blank lines raise no event.
            line = line.TrimEnd('\n', '\r');
            if (line.Trim().Length > 0)
            {
                // Written to the field rather than through the Message setter, which raises no
                // event; the event is raised explicitly here.
                _message = line;
                OnVideoRackRemoteClientEvent(new VideoRackRemoteClientEventArgs(VideoRackRemoteClientEventArgs.VideoRackRemoteClientEventTypes.Message));
            }
        }

        void RaiseError(string error)
        {
            // Like ProcessLine, this sets the field and raises the event itself, because the
            // LastError setter raises nothing.
            _lastError = error;
            OnVideoRackRemoteClientEvent(new VideoRackRemoteClientEventArgs(VideoRackRemoteClientEventArgs.VideoRackRemoteClientEventTypes.Error));
        }

        static string OneLine(string text)
        {
            // Each CR and each LF becomes one space, so "a\r\nb" becomes "a  b"; null becomes the
            // empty string.
            return text == null ? string.Empty : text.Replace("\r", " ").Replace("\n", " ");
        }

        static string FirstLine(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return string.Empty;
            }
            // Returns the text before the first CR or LF, so "x\ny" gives "x".
            int end = text.IndexOfAny(new[] { '\r', '\n' });
            return end < 0 ? text : text.Substring(0, end);
        }
    }
}

/*
 * Drives a networked video routing device over a line-based text protocol on TCP port 9990,
 * keeping a local copy of its model name, input and output counts, routes and labels. Connect
 * hands ProcessLine to the AsyncClient as its line callback. ProcessLine gathers lines into a
 * buffer until a blank line ends a block, then parses whichever section headers the block holds
 * and assigns the results through property setters. Each setter raises VideohubRemoteEvent with a
 * type naming what changed, so listeners read the matching property after the event. The device
 * section must arrive before label and routing sections, because it creates the fixed-size lists
 * those sections write into by index.
 */
using VideoRack;
using SocketUtilities;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace BmdUtilities
{
    public class VideohubRemote
    {
        /// <summary>
        /// Raised from every property setter below, even when the new value equals the old one; the
        /// args carry only the kind of change, never the data itself.
        /// </summary>
        public event EventHandler<VideohubRemoteEventArgs> VideohubRemoteEvent;

        public class VideohubRemoteEventArgs : EventArgs
        {
            public VideohubRemoteEventTypes VideohubRemoteEventType;

            public enum VideohubRemoteEventTypes
            {
                ConnectionStateChanged,
                NewVideohubInfos,
                NewCrossPoints,
                NewInputLabels,
                NewOutputLabels,
                Error,
                Response,
            }

            public VideohubRemoteEventArgs(VideohubRemoteEventTypes videohubRemoteEventType)
            {
                VideohubRemoteEventType = videohubRemoteEventType;
            }
        }

        public enum ConnectionStates
        {
            Connected,
            Disconnected,
        }

        public struct VideohubInfosData
        {
            public string ModelName;
            public int Inputs;
            public int Outputs;
        }

        public struct LabelData
        {
            public int Index;
            public string Name;
        }

        /// <summary>
        /// Line terminator used both to split incoming text and to end outgoing commands; a doubled
        /// terminator marks the end of a block in both directions.
        /// </summary>
        const string _eol = "\n";
        const int _port = 9990;
        ConnectionStates _connectionState;
        VideohubInfosData _videohubInfos;
        /// <summary>
        /// Indexed by output number; each slot holds the route for that output and is filled as
        /// routing blocks arrive.
        /// </summary>
        List<VideohubRemoteData.CrossPoint> _crossPoints;
        List<LabelData> _inputLabels;
        List<LabelData> _outputLabels;
        string _lastError;
        string _response;
        readonly AsyncClient _asyncClient;
        /// <summary>
        /// Text received since the last complete block; emptied once a block ending in a blank line
        /// has been handled.
        /// </summary>
        string _dataBlock;

        protected virtual void OnVideohubRemoteEvent(VideohubRemoteEventArgs args)
        {
            VideohubRemoteEvent?.Invoke(this, args);
        }

        /// <summary>
        /// Set to Connected only by ProcessLine, when a preamble is seen, and to Disconnected only
        /// by the constructor and OnAsyncClientEvent; every assignment raises
        /// ConnectionStateChanged.
        /// </summary>
        public ConnectionStates ConnectionState
        {
            get { return _connectionState; }
            private set
            {
                _connectionState = value;
                OnVideohubRemoteEvent(new VideohubRemoteEventArgs(VideohubRemoteEventArgs.VideohubRemoteEventTypes.ConnectionStateChanged));
            }
        }

        public VideohubInfosData VideohubInfos
        {
            get { return _videohubInfos; }
            private set
            {
                _videohubInfos = value;
                OnVideohubRemoteEvent(new VideohubRemoteEventArgs(VideohubRemoteEventArgs.VideohubRemoteEventTypes.NewVideohubInfos));
            }
        }

        public List<VideohubRemoteData.CrossPoint> CrossPoints
        {
            get { return _crossPoints; }
            private set
            {
                _crossPoints = value;
                OnVideohubRemoteEvent(new VideohubRemoteEventArgs(VideohubRemoteEventArgs.VideohubRemoteEventTypes.NewCrossPoints));
            }
        }

        public List<LabelData> InputLabels
        {
            get { return _inputLabels; }
            private set
            {
                _inputLabels = value;
                OnVideohubRemoteEvent(new VideohubRemoteEventArgs(VideohubRemoteEventArgs.VideohubRemoteEventTypes.NewInputLabels));
            }
        }

        public List<LabelData> OutputLabels
        {
            get { return _outputLabels; }
            private set
            {
                _outputLabels = value;
                OnVideohubRemoteEvent(new VideohubRemoteEventArgs(VideohubRemoteEventArgs.VideohubRemoteEventTypes.NewOutputLabels));
            }
        }

        /// <summary>
        /// Public setter, so callers can report errors too; each assignment raises an Error event,
        /// even for a repeated message.
        /// </summary>
        public string LastError
        {
            get => _lastError;
            set
            {
                _lastError = value;
                OnVideohubRemoteEvent(new VideohubRemoteEventArgs(VideohubRemoteEventArgs.VideohubRemoteEventTypes.Error));
            }
        }

        public string Response
        {
            get { return _response; }
            set
            {
                _response = value;
                OnVideohubRemoteEvent(new VideohubRemoteEventArgs(VideohubRemoteEventArgs.VideohubRemoteEventTypes.Response));
            }
        }

        /// <summary>
        /// Assigning ConnectionState here raises nothing, because no handler can be attached to
        /// VideohubRemoteEvent before the constructor returns.
        /// </summary>
        public VideohubRemote()
        {
            _asyncClient = new();
            _asyncClient.AsyncClientEvent += OnAsyncClientEvent;
            ConnectionState = ConnectionStates.Disconnected;
            _dataBlock = string.Empty;
        }

        /// <summary>
        /// Does not enqueue quit, unlike Disconnect; it only closes the client and unhooks the
        /// handler when the object is collected.
        /// </summary>
        ~VideohubRemote()
        {
            _asyncClient.Disconnect();
            _asyncClient.AsyncClientEvent -= OnAsyncClientEvent;
        }

        /// <summary>
        /// Only starts the client; ConnectionState turns Connected later, when ProcessLine parses
        /// the device's preamble block.
        /// </summary>
        public void Connect(string address)
        {
            _asyncClient.StartClient(address, _port, ProcessLine, _eol);
        }

        /// <summary>
        /// The two checks are independent: quit is sent only after the preamble has marked this
        /// object Connected, while the socket is closed whenever the client reports itself
        /// connected, even if no preamble ever arrived.
        /// </summary>
        public void Disconnect()
        {
            if (ConnectionState == ConnectionStates.Connected)
            {
                _asyncClient.EnqueueCommand("quit" + _eol, true);
            }
            if (_asyncClient.ConnectionState == AsyncClient.ConnectionStates.Connected)
            {
                _asyncClient.Disconnect();
            }
        }

        /// <summary>
        /// Sends all valid crosspoints as one routing block, and nothing for an empty list. Before
        /// a device block has been parsed, the input and output counts are 0, so every point is
        /// rejected. Example with 4 inputs and 4 outputs: points (2,1) and (5,0) give a block with
        /// the single line "2 1", and LastError is set for the second point.
        /// </summary>
        public void SetCrossPoints(List<VideohubRemoteData.CrossPoint> crossPoints)
        {
            if (crossPoints.Count > 0)
            {
                string command = "VIDEO OUTPUT ROUTING: \n";
                for (int i = 0; i < crossPoints.Count; i++)
                {
                    // Destination is an output number and Source an input number; each is checked
                    // against the counts from the device block.
                    if (crossPoints[i].Destination > -1 && crossPoints[i].Destination < _videohubInfos.Outputs
                        && crossPoints[i].Source > -1 && crossPoints[i].Source < _videohubInfos.Inputs)
                    {
                        command += crossPoints[i].Destination + " " + crossPoints[i].Source + "\n";
                    }
                    else { LastError = "Crospoint not valid"; }
                }
                command += _eol + _eol;
                _asyncClient.EnqueueCommand(command, true);
            }
        }

        /// <summary>
        /// Same range rule as SetCrossPoints, applied to a single route that is sent as a block
        /// with one line.
        /// </summary>
        public void SetCrossPoint(int destination, int source)
        {
            if (destination > -1 && destination < _videohubInfos.Outputs
                && source > -1 && source < _videohubInfos.Inputs)
            {
                _asyncClient.EnqueueCommand("VIDEO OUTPUT ROUTING:\n" + destination + " " + source + _eol + _eol, true);
            }
            else { LastError = "Crospoint not valid"; }
        }

        /// <summary>
        /// Sends the routing header with an empty body; any routing block that comes back is merged
        /// into CrossPoints by ProcessLine.
        /// </summary>
        public void GetCrossPoints()
        {
            _asyncClient.EnqueueCommand("VIDEO OUTPUT ROUTING:" + _eol + _eol, true);
        }

        public void GetInputLabels()
        {
            _asyncClient.EnqueueCommand("INPUT LABELS:" + _eol + _eol, true);
        }

        public void GetOutputLabels()
        {
            _asyncClient.EnqueueCommand("OUTPUT LABELS:" + _eol + _eol, true);
        }

        /// <summary>
        /// Reacts only to the client dropping its connection and ignores every other client event;
        /// Connected is set elsewhere, from the preamble.
        /// </summary>
        public void OnAsyncClientEvent(object sender, AsyncClient.AsyncClientEventArgs args)
        {
            switch (args.AsyncClientEventType)
            {
                case AsyncClient.AsyncClientEventArgs.AsyncClientEventTypes.ConnectionChangeState:
                    {
                        if (_asyncClient.ConnectionState == AsyncClient.ConnectionStates.Disconnected)
                        {
                            ConnectionState = ConnectionStates.Disconnected;
                        }
                        break;
                    }
                default:
                    break;
            }
        }

        /// <summary>
        /// Called by the AsyncClient with incoming text. Only pieces containing the terminator are
        /// kept. Once the buffer holds a blank line, each known header in it is handled in turn, so
        /// a buffer holding several sections updates them all. The buffer is then emptied, even if
        /// no header matched.
        /// </summary>
        public void ProcessLine(string line)
        {
            if (line.IndexOf(_eol) > -1)
            {
                _dataBlock += line;
            }

            if (_dataBlock.IndexOf(_eol + _eol) > -1)
            {
                string type = "PROTOCOL PREAMBLE:";
                if (_dataBlock.IndexOf(type) > -1)
                {
                    // Skips the header and the newline after it, and the body runs up to the blank
                    // line. For "PROTOCOL PREAMBLE:\nX\n\n", start lands on X and Response becomes
                    // "PROTOCOL PREAMBLE:X", with no separator between header and body.
                    int start = _dataBlock.IndexOf(type) + type.Length + 1;
                    int end = _dataBlock.IndexOf(_eol + _eol, start);
                    Response = type + _dataBlock[start..end];
                    // The preamble is what marks the session as Connected; the check keeps a
                    // repeated preamble from raising a second ConnectionStateChanged.
                    if (ConnectionState != ConnectionStates.Connected)
                    {
                        ConnectionState = ConnectionStates.Connected;
                    }
                }

                type = "VIDEOHUB DEVICE:";
                if (_dataBlock.IndexOf(type) > -1)
                {
                    VideohubInfos = ParseVideohubInfos(type, _dataBlock);
                    // New lists sized by the reported counts and filled with default entries
                    // replace any earlier ones; later label and routing blocks write into them by
                    // index.
                    CrossPoints = new(new VideohubRemoteData.CrossPoint[VideohubInfos.Outputs]);
                    InputLabels = new(new LabelData[VideohubInfos.Inputs]);
                    OutputLabels = new(new LabelData[VideohubInfos.Outputs]);
                }

                type = "INPUT LABELS:";
                if (_dataBlock.IndexOf(type) > -1)
                {
                    // Edits the current list in place and then reassigns it so the setter raises
                    // NewInputLabels; labels whose index falls outside the list are dropped.
                    List<LabelData> inputLabels = InputLabels;
                    List<LabelData> newLabels = ParseLabels(type, _dataBlock);
                    foreach (LabelData newLabel in newLabels)
                    {
                        if (newLabel.Index > -1 & newLabel.Index < inputLabels.Count)
                        {
                            inputLabels[newLabel.Index] = newLabel;
                        }
                    }
                    InputLabels = inputLabels;
                }

                type = "OUTPUT LABELS:";
                if (_dataBlock.IndexOf(type) > -1)
                {
                    List<LabelData> outputLabels = OutputLabels;
                    List<LabelData> newLabels = ParseLabels(type, _dataBlock);
                    foreach (LabelData newLabel in newLabels)
                    {
                        if (newLabel.Index > -1 & newLabel.Index < outputLabels.Count)
                        {
                            outputLabels[newLabel.Index] = newLabel;
                        }
                    }
                    OutputLabels = outputLabels;
                }

                type = "VIDEO OUTPUT ROUTING:";
                if (_dataBlock.IndexOf(type) > -1)
                {
                    List<VideohubRemoteData.CrossPoint> crossPoints = CrossPoints;
                    List<VideohubRemoteData.CrossPoint> newCrossPoints = ParseCrossPoints(type, _dataBlock);
                    foreach (VideohubRemoteData.CrossPoint newCrossPoint in newCrossPoints)
                    {
                        if (newCrossPoint.Destination > -1 & newCrossPoint.Destination < crossPoints.Count)
                        {
                            // The slot position is the destination, so a later route for the same
                            // output replaces the earlier one.
                            crossPoints[newCrossPoint.Destination] = newCrossPoint;
                        }
                    }
                    CrossPoints = crossPoints;
                }

                type = "CONFIGURATION:";
                if (_dataBlock.IndexOf(type) > -1)
                {
                    int start = _dataBlock.IndexOf(type) + type.Length + 1;
                    int end = _dataBlock.IndexOf(_eol + _eol, start);
                    Response = type + _dataBlock[start..end];
                }

                type = "END PRELUDE:";
                if (_dataBlock.IndexOf(type) > -1)
                {
                    Response = "Videohub initial dump end";
                }

                // Matched only at the very start of the buffer, unlike the headers above, which
                // may appear anywhere in it.
                type = "ACK";
                if (_dataBlock.IndexOf(type) == 0)
                {
                    Response = "Videohub command ok";
                }

                // Cleared completely, so any text that followed the blank line in the same buffer
                // is discarded.
                _dataBlock = string.Empty;
            }
        }

        /// <summary>
        /// Reads "destination source" lines after the header until the blank line. Trace for "VIDEO
        /// OUTPUT ROUTING:\n0 5\n1 3\n\n": start lands on 0. The text before the space gives
        /// destination 0 and the text up to the newline gives source 5. Start moves past both and
        /// the loop repeats for "1 3". No blank line follows the new start, so the loop ends with
        /// two points.
        /// </summary>
        List<VideohubRemoteData.CrossPoint> ParseCrossPoints(string crossPointsType, string datablock)
        {
            List<VideohubRemoteData.CrossPoint> crossPoints = new();
            int start = _dataBlock.IndexOf(_eol, datablock.IndexOf(crossPointsType)) + 1;
            while (datablock.IndexOf(_eol + _eol, start) > 0)
            {
                if (_dataBlock.IndexOf(" ") < 0) { break; }
                VideohubRemoteData.CrossPoint crossPoint = new();
                int end = _dataBlock.IndexOf(" ", start);
                string str = datablock[start..end];
                // Text that is not a number leaves 0, so such a line becomes a route to output 0
                // or from input 0.
                int.TryParse(str, out int destination);
                crossPoint.Destination = destination;
                start += str.Length + 1;
                end = _dataBlock.IndexOf(_eol, start);
                str = datablock[start..end];
                int.TryParse(str, out int source);
                crossPoint.Source = source;
                crossPoints.Add(crossPoint);
                start += str.Length + 1;
                if (_dataBlock.IndexOf(_eol + _eol, start) == 0) { break; }
            }
            return crossPoints;
        }

        /// <summary>
        /// Searches the whole block for each "name: value" line. A missing inputs or outputs line
        /// leaves 1, an unparsable value gives 0 and a negative value is raised to 0. A missing
        /// model name leaves an empty string.
        /// </summary>
        VideohubInfosData ParseVideohubInfos(string infosType, string datablock)
        {
            VideohubInfosData videohubInfos;
            videohubInfos.ModelName = string.Empty;
            videohubInfos.Inputs = 1;
            videohubInfos.Outputs = 1;

            string type = "Model name: ";
            int start = datablock.IndexOf(type);
            if (start > -1)
            {
                start += type.Length;
                int end = _dataBlock.IndexOf(_eol, start);
                string name = _dataBlock[start..end];
                videohubInfos.ModelName = name;
            }

            type = "Video inputs: ";
            start = datablock.IndexOf(type);
            if (start > -1)
            {
                start += type.Length;
                int end = _dataBlock.IndexOf(_eol, start);
                int.TryParse(_dataBlock[start..end], out int inputs);
                videohubInfos.Inputs = Math.Max(inputs, 0);
            }

            type = "Video outputs: ";
            start = datablock.IndexOf(type);
            if (start > -1)
            {
                start += type.Length;
                int end = _dataBlock.IndexOf(_eol, start);
                int.TryParse(_dataBlock[start..end], out int outputs);
                videohubInfos.Outputs = Math.Max(outputs, 0);
            }
            return videohubInfos;
        }

        /// <summary>
        /// Walks the lines the same way as ParseCrossPoints, but everything after the first space
        /// up to the newline becomes the name, so names may contain spaces: "3 Cam A" gives index 3
        /// and name "Cam A".
        /// </summary>
        List<LabelData> ParseLabels(string labelType, string datablock)
        {
            List<LabelData> labels = new();
            int start = _dataBlock.IndexOf(_eol, datablock.IndexOf(labelType)) + 1;
            while (datablock.IndexOf(_eol + _eol, start) > 0)
            {
                LabelData label = new();
                int end = _dataBlock.IndexOf(" ", start);
                string str = datablock[start..end];
                int.TryParse(str, out int index);
                label.Index = index;
                start += str.Length + 1;
                end = _dataBlock.IndexOf(_eol, start);
                str = datablock[start..end];
                label.Name = str;
                labels.Add(label);
                start += str.Length + 1;
                if (_dataBlock.IndexOf(_eol + _eol, start) == 0) { break; }
            }
            return labels;
        }
    }
}

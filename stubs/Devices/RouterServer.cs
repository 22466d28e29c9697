// Stand-in for the network video router (Videohub protocol, port 9990, LF lines, blocks ended by
// an empty line), written for this project from what BmdUtilities/VideohubRemote.cs sends and parses.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Devices
{
    public class RouterServer : LineServer
    {
        private readonly int[] _routing;
        private readonly string[] _inputLabels;
        private readonly string[] _outputLabels;

        public RouterServer(int inputs = 12, int outputs = 12) : base("router")
        {
            Inputs = inputs;
            Outputs = outputs;
            Model = "Videohub Stand-in " + inputs + "x" + outputs;
            _routing = new int[outputs];
            _inputLabels = new string[inputs];
            _outputLabels = new string[outputs];
            for (int i = 0; i < inputs; i++)
            {
                _inputLabels[i] = "Input " + (i + 1);
            }
            for (int i = 0; i < outputs; i++)
            {
                _routing[i] = i % inputs;
                _outputLabels[i] = "Output " + (i + 1);
            }
        }

        public string Model { get; set; }
        public string ProtocolVersion { get; set; } = "2.3";
        public int Inputs { get; }
        public int Outputs { get; }

        /// <summary>Source index routed to each output (0-based).</summary>
        public int[] Routing
        {
            get { lock (Sync) { return (int[])_routing.Clone(); } }
        }

        public string[] InputLabels
        {
            get { lock (Sync) { return (string[])_inputLabels.Clone(); } }
        }

        public string[] OutputLabels
        {
            get { lock (Sync) { return (string[])_outputLabels.Clone(); } }
        }

        /// <summary>Changes a route from the device side (front panel); every client is told.</summary>
        public void Route(int destination, int source)
        {
            lock (Sync)
            {
                _routing[destination] = source;
                Broadcast("VIDEO OUTPUT ROUTING:\n" + destination + " " + source + "\n\n");
            }
        }

        private class ClientState
        {
            public string Header;
            public List<string> Lines = new List<string>();
        }

        protected override void OnConnected(Connection connection)
        {
            connection.Tag = new ClientState();
            connection.Send("PROTOCOL PREAMBLE:\nVersion: " + ProtocolVersion + "\n\n");
            connection.Send("VIDEOHUB DEVICE:\nDevice present: true\nModel name: " + Model + "\nVideo inputs: " + Inputs + "\nVideo outputs: " + Outputs + "\n\n");
            connection.Send(Dump("INPUT LABELS:"));
            connection.Send(Dump("OUTPUT LABELS:"));
            connection.Send(Dump("VIDEO OUTPUT ROUTING:"));
            connection.Send("END PRELUDE:\n\n");
        }

        protected override void OnLine(Connection connection, string line)
        {
            ClientState state = (ClientState)connection.Tag;
            if (state.Header == null)
            {
                // Outside a block: a stray empty line (the client's preset recall ends with two)
                // is ignored, "quit" closes, anything else opens a block.
                if (line.Trim().Length == 0)
                {
                    return;
                }
                if (line.Trim() == "quit")
                {
                    connection.Close();
                    return;
                }
                state.Header = line.Trim();
                state.Lines.Clear();
                return;
            }
            if (line.Length > 0)
            {
                state.Lines.Add(line);
                return;
            }
            string header = state.Header;
            state.Header = null;
            HandleBlock(connection, header, state.Lines.ToList());
        }

        private void HandleBlock(Connection connection, string header, List<string> lines)
        {
            switch (header)
            {
                case "PING:":
                    connection.Send("ACK\n\n");
                    return;
                case "VIDEO OUTPUT ROUTING:":
                case "INPUT LABELS:":
                case "OUTPUT LABELS:":
                    break;
                default:
                    connection.Send("NAK\n\n");
                    return;
            }
            if (lines.Count == 0)
            {
                connection.Send("ACK\n\n");
                connection.Send(Dump(header));
                return;
            }
            bool routing = header == "VIDEO OUTPUT ROUTING:";
            int count = header == "INPUT LABELS:" ? Inputs : Outputs;
            List<KeyValuePair<int, string>> changes = new List<KeyValuePair<int, string>>();
            foreach (string line in lines)
            {
                int space = line.IndexOf(' ');
                int index;
                int source = 0;
                if (space < 1 || !int.TryParse(line.Substring(0, space), out index) || index < 0 || index >= count
                    || (routing && (!int.TryParse(line.Substring(space + 1).Trim(), out source) || source < 0 || source >= Inputs)))
                {
                    connection.Send("NAK\n\n");
                    return;
                }
                changes.Add(new KeyValuePair<int, string>(index, routing ? source.ToString() : line.Substring(space + 1)));
            }
            StringBuilder block = new StringBuilder(header + "\n");
            foreach (KeyValuePair<int, string> change in changes)
            {
                if (routing)
                {
                    _routing[change.Key] = int.Parse(change.Value);
                }
                else if (header == "INPUT LABELS:")
                {
                    _inputLabels[change.Key] = change.Value;
                }
                else
                {
                    _outputLabels[change.Key] = change.Value;
                }
                block.Append(change.Key + " " + change.Value + "\n");
            }
            connection.Send("ACK\n\n");
            Broadcast(block + "\n");
        }

        private string Dump(string header)
        {
            StringBuilder block = new StringBuilder(header + "\n");
            int count = header == "INPUT LABELS:" ? Inputs : Outputs;
            for (int i = 0; i < count; i++)
            {
                string value = header == "INPUT LABELS:" ? _inputLabels[i] : header == "OUTPUT LABELS:" ? _outputLabels[i] : _routing[i].ToString();
                block.Append(i + " " + value + "\n");
            }
            return block + "\n";
        }

        private void Broadcast(string text)
        {
            foreach (Connection connection in Connections)
            {
                connection.Send(text);
            }
        }
    }
}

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
            // The prelude has no VIDEO OUTPUT LOCKS block, which a real Videohub sends along with
            // the label and routing blocks.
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
            // Only routing blocks are handled here; a real Videohub also accepts PING, label and
            // output lock blocks, which this stub answers with NAK.
            if (header != "VIDEO OUTPUT ROUTING:")
            {
                connection.Send("NAK\n\n");
                return;
            }
            if (lines.Count == 0)
            {
                connection.Send("ACK\n\n");
                connection.Send(Dump(header));
                return;
            }
            List<KeyValuePair<int, int>> changes = new List<KeyValuePair<int, int>>();
            foreach (string line in lines)
            {
                string[] parts = line.Trim().Split(' ');
                if (parts.Length != 2 || !int.TryParse(parts[0], out int destination) || destination < 0 || destination >= Outputs
                    || !int.TryParse(parts[1], out int source) || source < 0 || source >= Inputs)
                {
                    connection.Send("NAK\n\n");
                    return;
                }
                changes.Add(new KeyValuePair<int, int>(destination, source));
            }
            StringBuilder block = new StringBuilder(header + "\n");
            foreach (KeyValuePair<int, int> change in changes)
            {
                _routing[change.Key] = change.Value;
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

// Stand-in for the network devices the rack drives (disk recorder, video router): the shared TCP
// line server under both. Written for this project; not a published emulator.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Devices
{
    /// <summary>
    /// Listens on 127.0.0.1, one reader thread per client, hands every received line (terminator
    /// removed) to the device under the device's lock. Replies are written whole, so blocks never
    /// interleave.
    /// </summary>
    public abstract class LineServer
    {
        protected readonly object Sync = new object();
        private readonly List<Connection> _connections = new List<Connection>();
        private readonly List<string> _received = new List<string>();
        private TcpListener _listener;
        private Thread _acceptThread;

        protected LineServer(string name)
        {
            Name = name;
        }

        public string Name { get; }
        public int Port { get; private set; }
        /// <summary>Where "name&lt; line" and connection notes go (the console program prints them).</summary>
        public Action<string> Log { get; set; }

        public IReadOnlyList<string> Received
        {
            get { lock (_received) { return _received.ToList(); } }
        }

        /// <summary>True once a line equal to <paramref name="line"/> was received.</summary>
        public bool WaitForReceived(string line, int timeoutMilliseconds = 5000)
        {
            return SpinWait.SpinUntil(() => Received.Contains(line), timeoutMilliseconds);
        }

        /// <summary>Port 0 picks a free port; read it back from <see cref="Port"/>.</summary>
        public void Start(int port)
        {
            _listener = new TcpListener(IPAddress.Loopback, port);
            _listener.Start();
            Port = ((IPEndPoint)_listener.LocalEndpoint).Port;
            _acceptThread = new Thread(AcceptLoop) { IsBackground = true, Name = Name + " accept" };
            _acceptThread.Start();
        }

        public void Stop()
        {
            _listener?.Stop();
            List<Connection> connections;
            lock (Sync) { connections = _connections.ToList(); }
            foreach (Connection connection in connections)
            {
                connection.Close();
            }
            _acceptThread?.Join(1000);
        }

        protected abstract void OnConnected(Connection connection);
        protected abstract void OnLine(Connection connection, string line);

        protected List<Connection> Connections
        {
            get { return _connections; }
        }

        private void AcceptLoop()
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = _listener.AcceptTcpClient();
                }
                catch (Exception)
                {
                    return;
                }
                Connection connection = new Connection(client);
                lock (Sync)
                {
                    _connections.Add(connection);
                    Log?.Invoke(Name + ": client connected (" + _connections.Count + ")");
                    OnConnected(connection);
                }
                new Thread(() => ReadLoop(connection)) { IsBackground = true, Name = Name + " client" }.Start();
            }
        }

        private void ReadLoop(Connection connection)
        {
            try
            {
                StreamReader reader = new StreamReader(connection.Client.GetStream(), new UTF8Encoding(false));
                string line;
                while (!connection.Closed && (line = reader.ReadLine()) != null)
                {
                    lock (_received) { _received.Add(line); }
                    Log?.Invoke(Name + "< " + line);
                    lock (Sync)
                    {
                        OnLine(connection, line);
                    }
                }
            }
            catch (Exception)
            {
                // socket closed by either side
            }
            connection.Close();
            lock (Sync)
            {
                if (_connections.Remove(connection))
                {
                    Log?.Invoke(Name + ": client disconnected (" + _connections.Count + ")");
                }
            }
        }

        public class Connection
        {
            private readonly object _writeLock = new object();

            public Connection(TcpClient client)
            {
                Client = client;
            }

            public TcpClient Client { get; }
            public bool Closed { get; private set; }
            /// <summary>Per-client device data (subscriptions, pending block).</summary>
            public object Tag { get; set; }

            public void Send(string text)
            {
                lock (_writeLock)
                {
                    if (Closed)
                    {
                        return;
                    }
                    try
                    {
                        byte[] bytes = Encoding.UTF8.GetBytes(text);
                        Client.GetStream().Write(bytes, 0, bytes.Length);
                    }
                    catch (Exception)
                    {
                        Close();
                    }
                }
            }

            public void Close()
            {
                Closed = true;
                try
                {
                    Client.Client.Shutdown(SocketShutdown.Both);
                }
                catch (Exception)
                {
                }
                Client.Close();
            }
        }
    }
}

using System.Collections.Concurrent;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using SocketUtilities;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace VideoRack.Tests
{
    public class SocketTests
    {
        internal static int FreePort()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        internal static bool WaitFor(System.Func<bool> done, int milliseconds = 5000)
        {
            return SpinWait.SpinUntil(done, milliseconds);
        }

        [Fact]
        public void ServerAndClientExchangeLinesOverLoopback()
        {
            int loopback = Enumerable.Range(0, HostInfos.AdaptaterList.Count).First(i => HostInfos.GetIpV4CardAddresse(i) == "127.0.0.1");
            int port = FreePort();
            AsyncServer server = new AsyncServer();
            ConcurrentQueue<string> serverLines = new ConcurrentQueue<string>();
            server.StartServer(loopback, port, line =>
            {
                serverLines.Enqueue(line);
                server.EnqueueCommand("pong\n", false);
            }, "\n");
            Assert.Equal(AsyncServer.ConnectionStates.Listening, server.ConnectionState);

            AsyncClient client = new AsyncClient();
            ConcurrentQueue<string> clientLines = new ConcurrentQueue<string>();
            client.StartClient("127.0.0.1", port, clientLines.Enqueue, "\n");
            Assert.True(WaitFor(() => client.ConnectionState == AsyncClient.ConnectionStates.Connected));

            client.EnqueueCommand("ping\n", false);
            Assert.True(WaitFor(() => clientLines.Contains("pong\n")));
            Assert.Contains("ping\n", serverLines);

            client.Disconnect();
            server.StopServer();
            Assert.Equal(AsyncServer.ConnectionStates.Stopped, server.ConnectionState);
        }

        [Fact]
        public void ClientReportsConnectionErrorThroughItsEvent()
        {
            AsyncClient client = new AsyncClient();
            ConcurrentQueue<AsyncClient.AsyncClientEventArgs> events = new ConcurrentQueue<AsyncClient.AsyncClientEventArgs>();
            client.AsyncClientEvent += (sender, e) => events.Enqueue(e);
            // A bound socket that does not listen: its port refuses connections.
            using Socket closed = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            closed.Bind(new IPEndPoint(IPAddress.Loopback, 0));
            client.StartClient("127.0.0.1", ((IPEndPoint)closed.LocalEndPoint).Port, line => { }, "\n");

            Assert.True(WaitFor(() => events.Any(e => e.AsyncClientEventType == AsyncClient.AsyncClientEventArgs.AsyncClientEventTypes.Error)));
            Assert.True(WaitFor(() => client.ConnectionState == AsyncClient.ConnectionStates.Disconnected));
        }
    }
}

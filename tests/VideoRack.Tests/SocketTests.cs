/*
 * These tests run the TCP server and client classes against each other and against raw sockets on
 * the loopback address. Each test takes a free port and starts the pieces it needs, then records
 * the asynchronous line callbacks and events in concurrent queues. It then spin-waits until the
 * expected line, message or connection state shows up. The assembly attribute stops the test
 * runner from running any two tests of this assembly at the same time.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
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
        /// <summary>
        /// Listening on port 0 lets the OS pick an unused port; the listener is stopped right after
        /// reading it, so the test server can bind that port.
        /// </summary>
        internal static int FreePort()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// SpinWait.SpinUntil returns true as soon as the condition holds and false once the
        /// timeout runs out, so asserting on the result turns a timeout into a test failure.
        /// </summary>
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
            // For each line received up to the "\n" delimiter, the handler stores it and then
            // answers with pong.
            server.StartServer(loopback, port, line =>
            {
                serverLines.Enqueue(line);
                server.EnqueueCommand("pong\n", false);
            }, "\n");
            // Checked with no wait: the server is already listening when StartServer returns.
            Assert.Equal(AsyncServer.ConnectionStates.Listening, server.ConnectionState);

            AsyncClient client = new AsyncClient();
            ConcurrentQueue<string> clientLines = new ConcurrentQueue<string>();
            client.StartClient("127.0.0.1", port, clientLines.Enqueue, "\n");
            // The client connects in the background, so its state is polled.
            Assert.True(WaitFor(() => client.ConnectionState == AsyncClient.ConnectionStates.Connected));

            client.EnqueueCommand("ping\n", false);
            Assert.True(WaitFor(() => clientLines.Contains("pong\n")));
            // No wait is needed here: the handler stores ping before it queues pong, so ping is in
            // the queue once pong has arrived.
            Assert.Contains("ping\n", serverLines);

            client.Disconnect();
            server.StopServer();
            Assert.Equal(AsyncServer.ConnectionStates.Stopped, server.ConnectionState);
            // The pending accept ends with the closed listener: a normal stop, no error.
            Assert.False(WaitFor(() => server.ConnectionState != AsyncServer.ConnectionStates.Stopped, 500));
        }

        [Fact]
        public void ServerClosesAClientOverTheLimitAndReusesTheSlotOfOneThatLeft()
        {
            int loopback = Enumerable.Range(0, HostInfos.AdaptaterList.Count).First(i => HostInfos.GetIpV4CardAddresse(i) == "127.0.0.1");
            int port = FreePort();
            AsyncServer server = new AsyncServer();
            ConcurrentQueue<string> lines = new ConcurrentQueue<string>();
            ConcurrentQueue<string> messages = new ConcurrentQueue<string>();
            server.AsyncServerEvent += (sender, e) => messages.Enqueue(e.Message);
            server.StartServer(loopback, port, lines.Enqueue, "\n");
            // 99 plain TcpClient connections fill every slot the server accepts.
            List<TcpClient> clients = Enumerable.Range(0, 99).Select(i => new TcpClient("127.0.0.1", port)).ToList();
            try
            {
                // All 99 slots taken: the next client is closed, and the server goes on listening.
                using (TcpClient over = new TcpClient("127.0.0.1", port))
                {
                    // A read that returns 0 means the server closed this extra connection; the 5 s
                    // timeout makes the read throw rather than hang if it never does.
                    over.ReceiveTimeout = 5000;
                    Assert.Equal(0, over.GetStream().Read(new byte[1]));
                }
                // A client that leaves frees its slot for a new one.
                clients[0].Close();
                // The server numbers its clients from 1, so the first connection is reported as
                // client 1.
                Assert.True(WaitFor(() => messages.Contains("Client 1 - 127.0.0.1 disconnected")));
                clients[0] = new TcpClient("127.0.0.1", port);
                // Raw bytes ending in the delimiter; the server hands the line on with the
                // delimiter kept.
                clients[0].GetStream().Write(System.Text.Encoding.UTF8.GetBytes("ping\n"));
                Assert.True(WaitFor(() => lines.Contains("ping\n")));
            }
            finally
            {
                // The server is stopped and every client closed even when an assertion above
                // fails.
                server.StopServer();
                clients.ForEach(client => client.Close());
            }
        }

        [Fact]
        public void ClientReportsConnectionErrorThroughItsEvent()
        {
            AsyncClient client = new AsyncClient();
            ConcurrentQueue<AsyncClient.AsyncClientEventArgs> events = new ConcurrentQueue<AsyncClient.AsyncClientEventArgs>();
            client.AsyncClientEvent += (sender, e) => events.Enqueue(e);
            // A bound socket that does not listen: its port refuses connections.
            using Socket closed = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            // The socket is bound but never told to listen, so connecting to its port is refused.
            closed.Bind(new IPEndPoint(IPAddress.Loopback, 0));
            client.StartClient("127.0.0.1", ((IPEndPoint)closed.LocalEndPoint).Port, line => { }, "\n");

            // The refusal comes back as an Error event, and the client then drops to Disconnected.
            Assert.True(WaitFor(() => events.Any(e => e.AsyncClientEventType == AsyncClient.AsyncClientEventArgs.AsyncClientEventTypes.Error)));
            Assert.True(WaitFor(() => client.ConnectionState == AsyncClient.ConnectionStates.Disconnected));
        }
    }
}

using System;
using System.Text;
using System.Net;
using System.Net.Sockets;
using System.Collections.Concurrent;

namespace SocketUtilities
{
    /// <summary>
    /// Class de gestion des communications socket Serveur
    /// Event utilisé pour gérer les messages et les erreurs
    /// </summary>
    public class AsyncServer
    {
        // déclaration de l'event serveur pour renvoyer l'event au class serveur
        public event EventHandler<AsyncServerEventArgs> AsyncServerEvent;
        /// <summary>
        /// Failures are reported through this event, and most of them also set ConnectionState to
        /// Error.
        /// </summary>
        protected virtual void OnAsyncServerEvent(AsyncServerEventArgs args)
        {
            AsyncServerEvent?.Invoke(this, args);
        }

        public enum ConnectionStates
        {
            Listening,
            Error,
            Stopped
        }

        private ConnectionStates _connectionState;

        public ConnectionStates ConnectionState
        {
            get { return _connectionState; }
            private set
            {
                // Every assignment raises a Connection event with no message, even when the value
                // is unchanged.
                _connectionState = value;
                OnAsyncServerEvent(new AsyncServerEventArgs(AsyncServerEventArgs.AsyncServerEventTypes.Connection));
            }
        }

        private Socket _listener;

        // limit number of clients. if more are trying to connect, disconnect
        private Socket[] _clients;

        private ConcurrentQueue<string> _commandQueue;

        private CallBackReadLine _callBackReadLine;

        private string _eol;

        public AsyncServer()
        {
            // The 99 slots cap simultaneous clients. A slot index plus one is the client number
            // shown in messages.
            _clients = new Socket[99];
        }

        /// <summary>
        /// Démarrer le serveur
        /// </summary>
        /// <param name="adapterIndex"></param>
        /// <param name="port"></param>
        public void StartServer(int adapterIndex, int port, CallBackReadLine callBackReadLine, string eol)
        {
            _eol = eol;

            try
            {
                _callBackReadLine = callBackReadLine;

                // Initialiser la file d'attente des commandes
                _commandQueue = new ConcurrentQueue<string>();

                // If the returned text is not an IP address, Parse throws and the failure is
                // reported as an Error event.
                IPAddress ipAd = IPAddress.Parse(HostInfos.GetIpV4CardAddresse(adapterIndex));
                // use local m/c IP address, and 
                IPEndPoint localEndPoint = new IPEndPoint(ipAd, port);

                _listener = new Socket(ipAd.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
                // If Bind fails, for example because the port is in use, the state is not set to
                // Listening.
                _listener.Bind(localEndPoint);
                // The backlog of 100 only bounds connections waiting to be accepted. The 99-slot
                // limit is applied later, in AcceptCallback.
                _listener.Listen(100);

                // Accepter les connexions de manière asynchrone
                _listener.BeginAccept(AcceptCallback, _listener);

                // Listening is set after the first accept has already been posted.
                ConnectionState = ConnectionStates.Listening;
            }
            catch (Exception e)
            {

                OnAsyncServerEvent(new AsyncServerEventArgs(AsyncServerEventArgs.AsyncServerEventTypes.Error, e.ToString()));
            }
        }

        private void AcceptCallback(IAsyncResult ar)
        {
            try
            {
                Socket listener = (Socket)ar.AsyncState;

                // Récupérer le socket du client
                Socket handler = listener.EndAccept(ar);

                // premier emplacement libre : celui d'un client déconnecté est réutilisé
                int clientIndex = Array.IndexOf(_clients, null);
                // When all slots are taken, the new connection is closed at once and reported as
                // an Error, and accepting still continues.
                if (clientIndex > -1)
                {
                    _clients[clientIndex] = handler;

                    // Gérer les clients reçus données
                    Receive(handler);

                    string message = $"Client {(clientIndex + 1)} - {((IPEndPoint)handler.RemoteEndPoint)?.Address} connected";

                    OnAsyncServerEvent(new AsyncServerEventArgs(AsyncServerEventArgs.AsyncServerEventTypes.Connection, message));
                }
                else
                {
                    handler.Close();
                    string message = "Maximum number of clients reached.";
                    OnAsyncServerEvent(new AsyncServerEventArgs(AsyncServerEventArgs.AsyncServerEventTypes.Error, message));
                }

                // Continuer à accepter des connexions
                listener.BeginAccept(AcceptCallback, listener);
            }
            catch (Exception e)
            {
                // StopServer a fermé ce listener : l'acceptation en attente se termine sans erreur
                if (ar.AsyncState != _listener)
                {
                    return;
                }
                // Any other failure ends the accept loop because no new BeginAccept is posted, so
                // no further client is accepted until StartServer runs again.
                OnAsyncServerEvent(new AsyncServerEventArgs(AsyncServerEventArgs.AsyncServerEventTypes.Error, e.ToString()));
                ConnectionState = ConnectionStates.Error;
            }
        }

        public void StopServer()
        {
            try
            {
                // Fermer comme un seul serveur
                if (_listener != null)
                {
                    // _listener est vidé avant la fermeture : AcceptCallback reconnaît un arrêt
                    Socket listener = _listener;
                    _listener = null;
                    listener.Close();
                }

                // Close is skipped only when Poll, waiting up to 5000 microseconds (5 ms), reports
                // the socket readable with no data available.
                for (int i = 0; i < _clients.Length; i++)
                {
                    // The disconnect callback may clear _clients[i] before Poll runs.
                    Socket client = _clients[i];
                    if (client != null)
                    {
                        try
                        {
                            client.Shutdown(SocketShutdown.Both);
                            client.BeginDisconnect(false, DisconnectCallBack, client);
                            if (!(client.Poll(5000, SelectMode.SelectRead) && client.Available == 0))
                            {
                                client.Close();
                            }
                        }
                        catch (SocketException e)
                        {
                            // Only a SocketException is handled per client, and the loop then
                            // moves on to the next slot.
                            OnAsyncServerEvent(new AsyncServerEventArgs(AsyncServerEventArgs.AsyncServerEventTypes.Error, $"Erreur lors de la déconnexion du client {i + 1} : {e.Message}"));
                        }
                    }
                }



                // Réinitialiser le tableau des clients
                _clients = new Socket[99];

                // Stopped is set only if no exception reached the outer handler.
                ConnectionState = ConnectionStates.Stopped;
                OnAsyncServerEvent(new AsyncServerEventArgs(AsyncServerEventArgs.AsyncServerEventTypes.Connection, "Tous les clients sont déconnectés et le serveur est arrêté."));
            }
            catch (Exception e)
            {
                OnAsyncServerEvent(new AsyncServerEventArgs(AsyncServerEventArgs.AsyncServerEventTypes.Error, "Erreur lors de l'arrêt du serveur : " + e.Message));
                ConnectionState = ConnectionStates.Error;
            }
        }

        private void DisconnectCallBack(IAsyncResult ar)
        {
            try
            {
                Socket client = (Socket)ar.AsyncState;

                client.EndDisconnect(ar);

                // Once StopServer has replaced the array, the socket is no longer found here, so
                // no slot is freed and no message is raised.
                int clientIndex = Array.IndexOf(_clients, client);

                if (clientIndex != -1)
                {
                    _clients[clientIndex] = null;
                    OnAsyncServerEvent(new AsyncServerEventArgs(AsyncServerEventArgs.AsyncServerEventTypes.Connection, $"Client {clientIndex + 1} - {((IPEndPoint)client.RemoteEndPoint)?.Address} disconnected"));
                }
            }
            catch (Exception e)
            {
                OnAsyncServerEvent(new AsyncServerEventArgs(AsyncServerEventArgs.AsyncServerEventTypes.Error, e.ToString()));
                ConnectionState = ConnectionStates.Error;
            }
        }

        /// <summary>
        /// State object for reading client data asynchronously
        /// </summary>
        public class StateObject
        {
            public Socket WorkSocket = null;
            public const int BufferSize = 1024;
            public byte[] Buffer = new byte[BufferSize];
            public StringBuilder StringBuilder = new StringBuilder();
        }
        private void Receive(Socket client)
        {
            try
            {
                StateObject state = new StateObject
                {
                    WorkSocket = client
                };

                // Commencer à recevoir les données
                client.BeginReceive(state.Buffer, 0, StateObject.BufferSize, SocketFlags.None, ReceiveCallback, state);
            }
            catch (Exception e)
            {
                OnAsyncServerEvent(new AsyncServerEventArgs(AsyncServerEventArgs.AsyncServerEventTypes.Error, e.ToString()));
                ConnectionState = ConnectionStates.Error;
            }
        }

        /// <summary>
        /// Convert data from client response in String UTF-8 and send a call back to handler
        /// </summary>
        /// <param name="ar"></param>
        private void ReceiveCallback(IAsyncResult ar)
        {
            try
            {
                StateObject state = (StateObject)ar.AsyncState;
                Socket client = state.WorkSocket;

                int bytesRead = client.EndReceive(ar);
                if (bytesRead > 0)
                {
                    state.StringBuilder.Append(Encoding.UTF8.GetString(state.Buffer, 0, bytesRead));

                    // continuer à lire si la réponse n'est pas terminée

                    // Récupérer le message répondu terminé par le caractère _eol
                    string content = state.StringBuilder.ToString();

                    // Framing is the same as in the client: each line keeps its _eol, and a
                    // trailing fragment stays buffered. All clients share one callback, and the
                    // line carries no sign of which client sent it.
                    while (content.IndexOf(_eol) > -1)
                    {
                        // Récupère les lignes terminées par le caractère de fin configuré dans l'OSC : _eol
                        string message = content.Substring(0, content.IndexOf(_eol) + _eol.Length);

                        //Retirer ce message de la mémoire
                        state.StringBuilder.Remove(0, message.Length);

                        // call the callback sub that will handle data more globally instead of each server/client channel
                        _callBackReadLine(message);

                        // mettre à jour le contenu restant du buffer avant analyse de la validité des caractères de fin de ligne
                        content = state.StringBuilder.ToString();
                    }

                    // A fragment keeps the same state for the next read. When the buffer is empty,
                    // a new read starts and one queued command is sent back to this same client.
                    if (state.StringBuilder.Length > 0)
                    {
                        client.BeginReceive(state.Buffer, 0, StateObject.BufferSize, SocketFlags.None, ReceiveCallback, state);
                    }
                    else
                    {
                        Receive(client);
                        Send(client);
                    }
                }
                else if (_listener != null)
                {
                    // Le client a fermé la connexion : libérer son emplacement (à l'arrêt, StopServer s'en charge)
                    int clientIndex = Array.IndexOf(_clients, client);
                    if (clientIndex != -1)
                    {
                        _clients[clientIndex] = null;
                        OnAsyncServerEvent(new AsyncServerEventArgs(AsyncServerEventArgs.AsyncServerEventTypes.Connection, $"Client {clientIndex + 1} - {((IPEndPoint)client.RemoteEndPoint)?.Address} disconnected"));
                    }
                    client.Close();
                }
            }
            catch (Exception e)
            {
                OnAsyncServerEvent(new AsyncServerEventArgs(AsyncServerEventArgs.AsyncServerEventTypes.Error, e.ToString()));
                // A failure on any single client sets the whole server state to Error.
                ConnectionState = ConnectionStates.Error;
            }
        }

        /// <summary>
        /// mettre en attente l'envoi de données vers le client
        /// </summary>
        /// <param name="client"></param>
        private void Send(Socket client)
        {
            // There is one queue for all clients and each call takes one command, so a command
            // reaches exactly one client, never all of them.
            try
            {
                // vérifier s'il y a en attente au moins une commande
                if (_commandQueue.TryDequeue(out string command))
                {
                    // Convert the string data to byte data using UTF8 encoding.
                    byte[] byteData = Encoding.UTF8.GetBytes(command);

                    // Begin sending the data to the remote device.  
                    client.BeginSend(byteData, 0, byteData.Length, SocketFlags.None, SendCallback, client);
                }
            }
            catch (Exception e)
            {
                OnAsyncServerEvent(new AsyncServerEventArgs(AsyncServerEventArgs.AsyncServerEventTypes.Error, e.ToString()));
                ConnectionState = ConnectionStates.Error;
            }
        }

        private void SendCallback(IAsyncResult ar)
        {
            try
            {
                Socket client = (Socket)ar.AsyncState;

                // Complete sending the data to the remote device.  
                client.EndSend(ar);
            }
            catch (Exception e)
            {
                OnAsyncServerEvent(new AsyncServerEventArgs(AsyncServerEventArgs.AsyncServerEventTypes.Error, e.ToString()));
                ConnectionState = ConnectionStates.Error;
            }
        }

        /// <summary>
        /// mettre en attente une commande pour envoi vers le client
        /// </summary>
        /// <param name="command"></param>
        /// <param name="highPriority"></param>
        public void EnqueueCommand(string command, bool highPriority)
        {
            // si la commande doit être envoyée en urgence en remplacement de la commande actuellement en attente d'envoi
            if (highPriority)
            {
                // sauvegarder les commandes en attente
                var messagesInQueue = new System.Collections.Generic.List<string>();

                // Draining and refilling behind the new command puts it first and keeps the others
                // in order. Example: pending A, B plus X gives X, A, B.
                while (_commandQueue.TryDequeue(out string messageToQueue))
                {
                    messagesInQueue.Add(messageToQueue);
                }

                // interposer la commande à envoyer
                _commandQueue.Enqueue(command);

                // remettre les autres commandes en attente
                foreach (var message in messagesInQueue)
                {
                    _commandQueue.Enqueue(message);
                }
            }
            else
            {
                // Nothing in this method catches exceptions. The queue only exists after
                // StartServer, so an earlier call throws to the caller.
                _commandQueue.Enqueue(command);
            }

            // Vérifier s'il y a des messages à envoyer
            foreach (var client in _clients)
            {
                // s'il y a un client connecté
                if (client != null)
                {
                    // Clients are offered commands in slot order, one each, so a single command
                    // goes only to the lowest connected slot. With no connected client, the
                    // command waits until some client completes a read.
                    if (client.Connected)
                    {
                        Send(client);
                    }
                }
            }
        }

        /// <summary>
        /// Delegate permettant la lecture des messages socket
        /// </summary>
        /// <param name="message"></param>
        public delegate void CallBackReadLine(string message);

        /// <summary>
        /// Class Event
        /// </summary>
        /// <param name="asyncServerEventType"></param>
        public class AsyncServerEventArgs : EventArgs
        {
            public AsyncServerEventTypes AsyncServerEventType;
            public string Message;

            /// <summary>
            /// Différent types d'event envoyé
            /// </summary>
            public enum AsyncServerEventTypes
            {
                Connection,
                Error
            }

            public AsyncServerEventArgs(AsyncServerEventTypes asyncServerEventType)
            {
                AsyncServerEventType = asyncServerEventType;
            }

            public AsyncServerEventArgs(AsyncServerEventTypes asyncServerEventType, string message)
            {
                AsyncServerEventType = asyncServerEventType;
                Message = message;
            }
        }
    }
}

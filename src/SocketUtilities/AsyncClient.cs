using System;
using System.Collections.Concurrent;
using System.Text;
using System.Net;
using System.Net.Sockets;

namespace SocketUtilities
{
    /// <summary>
    /// Class permettant de gérer les comm. socket Client,
    /// event utilisé pour gérer les message et les erreur
    /// </summary>
    public class AsyncClient
    {
        // déclaration de l'event client pour renvoyer l'event au class client
        public event EventHandler<AsyncClientEventArgs> AsyncClientEvent;
        /// <summary>
        /// Socket failures are reported through this event instead of being thrown, so a caller
        /// only learns of a failed connect or send by subscribing.
        /// </summary>
        protected virtual void OnAsyncClientEvent(AsyncClientEventArgs args)
        {
            AsyncClientEvent?.Invoke(this, args);
        }

        private ConnectionStates _connectionState;
        private CallBackReadLine _callBackReadLine;

        private Socket _client;

        private ConcurrentQueue<string> _commandQueue;

        private string _eol;

        public enum ConnectionStates
        {
            Connected,
            Disconnected
        }

        public ConnectionStates ConnectionState
        {
            get { return _connectionState; }
            // Every assignment raises ConnectionChangeState, even when the value is unchanged, so
            // a Disconnect and its callback report Disconnected twice.
            private set
            {
                _connectionState = value;
                OnAsyncClientEvent(new AsyncClientEventArgs(AsyncClientEventArgs.AsyncClientEventTypes.ConnectionChangeState));
            }
        }

        /// <summary>
        /// A port of zero or less returns at once, with no connection and no event. The address
        /// must be an IP literal because IPAddress.Parse does not resolve host names; a bad string
        /// ends as an Error event.
        /// </summary>
        public void StartClient(string serverAddress, int serverPort, CallBackReadLine callBackReadLine, string eol)
        {
            if (serverPort > 0)
            {
                try
                {
                    // The queue is replaced on each call, so commands left from a previous
                    // connection are dropped.
                    _callBackReadLine = callBackReadLine;
                    _eol = eol;

                    // Initialiser la file d'attente des commandes
                    _commandQueue = new ConcurrentQueue<string>();
                    IPAddress ipAd = IPAddress.Parse(serverAddress);
                    // The socket takes its address family from the parsed address, so an IPv6
                    // literal gets an IPv6 socket.
                    IPEndPoint remoteEndPoint = new IPEndPoint(ipAd, serverPort);

                    // create the socket object  
                    _client = new Socket(ipAd.AddressFamily, SocketType.Stream, ProtocolType.Tcp);

                    // Se connecter au serveur de manière asynchrone
                    _client.BeginConnect(remoteEndPoint, ConnectCallback, _client);
                }
                catch (Exception e)
                {

                    OnAsyncClientEvent(new AsyncClientEventArgs(AsyncClientEventArgs.AsyncClientEventTypes.Error, e.ToString()));
                }
            }

        }

        private void ConnectCallback(IAsyncResult ar)
        {
            try
            {
                Socket client = (Socket)ar.AsyncState;


                // Terminer la connexion
                client.EndConnect(ar);

                // Connected is set only after EndConnect succeeds, and EnqueueCommand refuses
                // commands until then.
                ConnectionState = ConnectionStates.Connected;

                // Préparer la réception de données
                Receive(_client);
            }
            catch (Exception e)
            {
                OnAsyncClientEvent(new AsyncClientEventArgs(AsyncClientEventArgs.AsyncClientEventTypes.Error, e.ToString()));
                // A failed connect raises the Error event first and then leaves the state at
                // Disconnected.
                ConnectionState = ConnectionStates.Disconnected;
            }
        }

        public void Disconnect()
        {
            try
            {
                // Before any StartClient, _client is null, and the exception is reported as an
                // Error event.
                _client.Shutdown(SocketShutdown.Both);
                _client.BeginDisconnect(true, DisconnectCallBack, _client);

                // Mettre l'etat de la connection à déconnecté
                ConnectionState = ConnectionStates.Disconnected;
            }
            catch (Exception exception)
            {
                OnAsyncClientEvent(new AsyncClientEventArgs(AsyncClientEventArgs.AsyncClientEventTypes.Error, exception.ToString()));
            }
        }

        private void DisconnectCallBack(IAsyncResult ar)
        {
            try
            {
                Socket client = (Socket)ar.AsyncState;

                client.EndDisconnect(ar);
                // StartClient crée un nouveau socket à chaque connexion : fermer celui-ci
                client.Close();

                // Mettre l'etat de la connection à déconnecté
                ConnectionState = ConnectionStates.Disconnected;
            }
            catch (Exception exception)
            {
                OnAsyncClientEvent(new AsyncClientEventArgs(AsyncClientEventArgs.AsyncClientEventTypes.Error, exception.ToString()));
            }
        }

        /// <summary>
        /// Per-read state: a 1024-byte buffer and a StringBuilder that carries an unterminated line
        /// from one read to the next.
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
                // Créer le StateObject pour suivre la lecture
                StateObject state = new StateObject
                {
                    WorkSocket = client
                };

                // Commencer à lire les données de manière asynchrone
                client.BeginReceive(state.Buffer, 0, StateObject.BufferSize, SocketFlags.None, ReceiveCallback, state);
            }
            catch (Exception e)
            {
                OnAsyncClientEvent(new AsyncClientEventArgs(AsyncClientEventArgs.AsyncClientEventTypes.Error, e.ToString()));
            }
        }

        private void ReceiveCallback(IAsyncResult ar)
        {
            try
            {
                StateObject state = (StateObject)ar.AsyncState;
                Socket client = state.WorkSocket;

                // Terminer la lecture
                int bytesRead = client.EndReceive(ar);

                if (bytesRead > 0)
                {
                    // Ajouter les données reçues au StringBuilder
                    state.StringBuilder.Append(Encoding.UTF8.GetString(state.Buffer, 0, bytesRead));

                    // Récupérer le message répondu terminé par le caractère _eol
                    string content = state.StringBuilder.ToString();

                    // Each complete line goes to the callback with its _eol still attached, and
                    // text after the last terminator stays buffered. Example with _eol "\n":
                    // buffer "OK\nER" gives a callback with "OK\n" and keeps "ER".
                    while (content.IndexOf(_eol) > -1)
                    {
                        string message = string.Empty;

                        // Récupère les lignes terminées par le caractère de fin configuré dans l'OSC : _eol
                        message = content.Substring(0, content.IndexOf(_eol) + _eol.Length);

                        //Retirer ce message de la mémoire
                        state.StringBuilder.Remove(0, message.Length);

                        // Traiter le message reçu
                        _callBackReadLine(message);

                        content = state.StringBuilder.ToString();
                    }

                    // A leftover fragment keeps the same state so the next read completes it. A
                    // fresh read starts, and one queued command is sent, only when the buffer is
                    // fully consumed, so queued commands follow complete replies.
                    if (state.StringBuilder.Length > 0)
                    {
                        client.BeginReceive(state.Buffer, 0, StateObject.BufferSize, SocketFlags.None, ReceiveCallback, state);
                    }
                    // continuer à lire les données
                    else
                    {
                        Receive(_client);
                        // vérifier si une commande doit être envoyée pour chaque client traité
                        // sécurité pour envoyer des commandes
                        Send(_client);
                    }
                }
                else
                {
                    // EndReceive returning zero means the server closed its side.
                    Disconnect();
                }
            }
            catch (Exception e)
            {
                OnAsyncClientEvent(new AsyncClientEventArgs(AsyncClientEventArgs.AsyncClientEventTypes.Error, e.ToString()));
            }
        }

        /// <summary>
        /// Sends at most one command per call and adds no terminator, so any line ending must
        /// already be in the queued string.
        /// </summary>
        private void Send(Socket client)
        {
            // vérifier s'il y a en attente au moins une commande
            try
            {
                if (_commandQueue.Count > 0)
                {
                    string command = string.Empty;

                    // TryDequeue can still fail if another thread emptied the queue after the
                    // Count check, and then nothing is sent.
                    if (_commandQueue.TryDequeue(out command))
                    {
                        // Convertir les données en bytes
                        byte[] byteData = Encoding.UTF8.GetBytes(command);

                        // Commencer à envoyer les données de manière asynchrone
                        client.BeginSend(byteData, 0, byteData.Length, SocketFlags.None, SendCallback, client);
                    }
                }
            }

            catch (Exception e)
            {
                OnAsyncClientEvent(new AsyncClientEventArgs(AsyncClientEventArgs.AsyncClientEventTypes.Error, e.ToString()));
            }
        }

        private void SendCallback(IAsyncResult ar)
        {
            try
            {
                Socket client = (Socket)ar.AsyncState;

                // Terminer l'envoi des données
                client.EndSend(ar);
            }
            catch (Exception e)
            {
                OnAsyncClientEvent(new AsyncClientEventArgs(AsyncClientEventArgs.AsyncClientEventTypes.Error, e.ToString()));
            }
        }

        /// <summary>
        /// Envoyer une commande au Serveur
        /// </summary>
        /// <param name="command"></param>
        /// <param name="highPriority"></param>
        public void EnqueueCommand(string command, bool highPriority)
        {
            try
            {
                // When not connected, the command is dropped and only an Error event reports it.
                if (_connectionState == ConnectionStates.Connected)
                {

                    // High priority puts the command at the head of the queue. Pending commands
                    // are drained, the new one is enqueued, and the others go back in their
                    // original order. Example: pending A, B plus X gives X, A, B.
                    if (highPriority)
                    {
                        // la haute priorité remplace la ou les premières commandes de la liste d'attente
                        // sauvegarde les commandes
                        var messagesInQueue = new System.Collections.Generic.List<string>();

                        // Count is read once, so the drain stops after the commands present at
                        // this moment.
                        int queuedCount = _commandQueue.Count;
                        for (int i = 0; i < queuedCount; i++)
                        {
                            string messageToQueue;
                            _commandQueue.TryDequeue(out messageToQueue);
                            messagesInQueue.Add(messageToQueue);
                        }

                        // interposer la commande haut priorité
                        _commandQueue.Enqueue(command);

                        // remettre les autres commandes en attente
                        for (int i = 0; i < messagesInQueue.Count; i++)
                        {
                            _commandQueue.Enqueue(messagesInQueue[i]);
                        }

                    }
                    else
                    {
                        // Envoyer une commande en faible priorité
                        _commandQueue.Enqueue(command);
                    }

                    // Sends right away, without waiting for a reply.
                    Send(_client);
                }

                else
                {
                    OnAsyncClientEvent(new AsyncClientEventArgs(AsyncClientEventArgs.AsyncClientEventTypes.Error, "Client not connected"));
                }
            }
            catch (Exception e)
            {
                OnAsyncClientEvent(new AsyncClientEventArgs(AsyncClientEventArgs.AsyncClientEventTypes.Error, e.ToString()));
            }
        }

        /// <summary>
        /// Receives each complete line with its terminator still attached.
        /// </summary>
        public delegate void CallBackReadLine(string message);

        /// <summary>
        /// Class Event
        /// </summary>
        /// <param name="asyncClientEventType"></param>
        public class AsyncClientEventArgs : EventArgs
        {
            public AsyncClientEventTypes AsyncClientEventType;
            public string Message;

            public enum AsyncClientEventTypes
            {
                ConnectionChangeState,
                Error
            }

            public AsyncClientEventArgs(AsyncClientEventTypes asyncClientEventType)
            {
                AsyncClientEventType = asyncClientEventType;
            }

            public AsyncClientEventArgs(AsyncClientEventTypes asyncClientEventType, string message)
            {
                AsyncClientEventType = asyncClientEventType;
                Message = message;
            }
        }

    }
}

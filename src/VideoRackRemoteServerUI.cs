/*
 * Runs a remote-control server for the rack and turns what it reports into RemoteCommandRecieved
 * events on Unity's main loop. Initialize creates the server, subscribes to its event, starts it
 * on the saved port and then starts a polling coroutine. The server's event handler only raises
 * flags or stores the latest command in a struct. The coroutine checks those every 0.1 seconds,
 * shows status messages or raises RemoteCommandRecieved, and clears each flag. Listeners read
 * RemoteCommandType to learn which payload property is set.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Net;
using UnityEngine;
using VideoRack;

public class VideoRackRemoteServerUI : MonoBehaviour
{
    #region Delegates & Events

    /// <summary>
    /// Payload for RemoteCommandRecieved. Each constructor sets the command type and at most one
    /// payload, and the others keep their defaults (null or 0). A Transport event carries
    /// TransportCommand and may add TimecodePreset, RecallPreset carries Index, ImportEditList
    /// carries EditList, and ClearPlaylist carries none.
    /// </summary>
    public class RemoteEventArgs : EventArgs
    {
        public enum RemoteCommandTypes
        {
            Transport,
            RecallPreset,
            ImportEditList,
            ClearPlaylist,
        }

        public RemoteCommandTypes RemoteCommandType { get; set; }
        public TransportCommand TransportCommand { get; set; }
        public int Index { get; set; }
        public string TimecodePreset { get; set; }
        public List<ClipData> EditList { get; set; }

        public RemoteEventArgs(RemoteCommandTypes remoteCommandType)
        {
            RemoteCommandType = remoteCommandType;
        }

        public RemoteEventArgs(RemoteCommandTypes remoteCommandType, TransportCommand transportCommand)
        {
            RemoteCommandType = remoteCommandType;
            TransportCommand = transportCommand;
        }

        public RemoteEventArgs(RemoteCommandTypes remoteCommandType, int index)
        {
            RemoteCommandType = remoteCommandType;
            Index = index;
        }

        public RemoteEventArgs(RemoteCommandTypes remoteCommandType, string timecodePreset)
        {
            RemoteCommandType = remoteCommandType;
            TimecodePreset = timecodePreset;
        }

        public RemoteEventArgs(RemoteCommandTypes remoteCommandType, List<ClipData> editList)
        {
            RemoteCommandType = remoteCommandType;
            EditList = editList;
        }
    }

    public event EventHandler<RemoteEventArgs> RemoteCommandRecieved;

    /// <summary>
    /// The null-conditional invoke means raising with no subscribers does nothing.
    /// </summary>
    protected virtual void OnRemoteCommandRecieved(RemoteEventArgs args)
    {
        RemoteCommandRecieved?.Invoke(this, args);
    }

    #endregion

    #region Private variables
    
    private VideoRackUI _videoRackUI;

    private VideoRackRemoteServer _videoRackRemoteServer;
    /// <summary>
    /// These flags are set by OnVideoRackRemoteServerEvent and cleared by RemoteServerPolling after
    /// it acts on them. A flag only records that something happened, and the detail is read from
    /// the server when the coroutine runs.
    /// </summary>
    private bool _newRemoteServerConnectionState;
    private bool _newRemoteServerError;
    private bool _newRemoteServerMessage;
    private bool _newEditList;
    private bool _clearPlaylist;
    /// <summary>
    /// Holds only the latest transport command. If two arrive within one polling tick, the second
    /// replaces the first before it is sent.
    /// </summary>
    private NewRemoteServerTransportCommand _newRemoteServerTransportCommand;
    private NewRemoteServerRecallPreset _newRemoteServerRecallPreset;
    
    /// <summary>
    /// The coroutine mutates IsNew in place on the field of this struct type, which works because
    /// it is a field and not a property returning a copy.
    /// </summary>
    struct NewRemoteServerTransportCommand
    {
        public bool IsNew;
        public TransportCommand TransportCommand;
        public string TimecodePreset;
    }

    struct NewRemoteServerRecallPreset
    {
        public bool IsNew;
        public int PresetIndex;
    }

    #endregion

    #region Public variables

    /// <summary>
    /// Initialize overwrites this with the saved RemotePort, and ChangePort and
    /// StartRemoteServerFromModule replace it.
    /// </summary>
    public int _currentPort;
    
    #endregion

    #region Public functions

    /// <summary>
    /// The other public members rely on the references set here, so this must run first. The
    /// handler is attached before StartRemoteServer so that events raised while the server starts
    /// reach it.
    /// </summary>
    public void Initialize(VideoRackUI videoRackUI)
    {
        _videoRackUI = videoRackUI;

        _videoRackRemoteServer = new VideoRackRemoteServer();        
        _videoRackRemoteServer.VideoRackRemoteServerEvent += OnVideoRackRemoteServerEvent;
        _currentPort = _videoRackUI.VideoRackData.RemotePort;
        Debug.Log(" >>>  StartServer  <<<<< ");
        StartRemoteServer();        
        StartCoroutine(RemoteServerPolling());
    }

    public void StartRemoteServer()
    {

        // A connected server is stopped before the port is probed and the server is started again.
        if(_videoRackRemoteServer.ConnectionState == VideoRackRemoteServer.ConnectionStates.Connected)
        {
            _videoRackRemoteServer.StopServer();
        }
        // If the port is taken, no server is started and only an error message is shown.
        if(IsPortAvailable(_currentPort))
        {
            _videoRackRemoteServer.StartServer(_videoRackUI.VideoRackData.NetworCardIndex, _currentPort);
            _videoRackUI.Status.DisplayMessage( $"Server started on port {_currentPort}");
        }
        else
        {
            _videoRackUI.Status.DisplayMessage($"Port {_currentPort} is already in use. Please choose another port.", true);
        }
    }

    /// <summary>
    /// Works like StartRemoteServer but takes the port from the caller, replacing _currentPort even
    /// when that port then turns out to be in use.
    /// </summary>
    public void StartRemoteServerFromModule(int port)
    {

        if (_videoRackRemoteServer.ConnectionState == VideoRackRemoteServer.ConnectionStates.Connected)
        {
            _videoRackRemoteServer.StopServer();
        }
        _currentPort = port;
        if (IsPortAvailable(_currentPort))
        {
            _videoRackRemoteServer.StartServer(_videoRackUI.VideoRackData.NetworCardIndex, _currentPort);
            _videoRackUI.Status.DisplayMessage($"Server started on port {_currentPort}");
        }
        else
        {
            _videoRackUI.Status.DisplayMessage($"Port {_currentPort} is already in use. Please choose another port.", true);
        }
    }

    /// <summary>
    /// An unchanged port does nothing, so re-entering the current port does not restart the server.
    /// An unavailable port leaves _currentPort and the running server untouched.
    /// </summary>
    public void ChangePort(int newPort)
    {
        if (_currentPort != newPort)
        {
            // Check if the new port is available
            if (IsPortAvailable(newPort))
            {
                _currentPort = newPort;
                StartRemoteServer();
            }
            else
            {
                _videoRackUI.Status.DisplayMessage($"Port {newPort} is unavailable. Choose another port.", true);
            }
        }
    }

    /// <summary>
    /// Probes a port by briefly starting a TcpListener on all interfaces; a SocketException on
    /// binding counts the port as in use. The probe is stopped in finally before the real server
    /// binds. For example, with another listener already bound to 9000, IsPortAvailable(9000)
    /// returns false.
    /// </summary>
    private bool IsPortAvailable(int port)
    {
        bool isAvailable = true;
        TcpListener tcpListener = null;

        try
        {
            tcpListener = new TcpListener(IPAddress.Any, port);
            tcpListener.Start();
        }
        catch (SocketException)
        {
            isAvailable = false;
        }
        finally
        {
            tcpListener.Stop();
        }

        return isAvailable;
    }

    // Called when a VideoRackRemoteServer event is raised
    private void OnVideoRackRemoteServerEvent(object o, VideoRackRemoteServer.VideoRackRemoteServerEventArgs args)
    {
        // Only flags and command data are recorded here, and all UI work happens later in
        // RemoteServerPolling. Event types not listed are ignored.
        switch (args.VideoRackRemoteServerEventType)
        {
            case VideoRackRemoteServer.VideoRackRemoteServerEventArgs.VideoRackRemoteServerEventTypes.ConnectionStateChanged:
                _newRemoteServerConnectionState = true;
                break;
            case VideoRackRemoteServer.VideoRackRemoteServerEventArgs.VideoRackRemoteServerEventTypes.Error:
                _newRemoteServerError = true;
                break;
            case VideoRackRemoteServer.VideoRackRemoteServerEventArgs.VideoRackRemoteServerEventTypes.Message:
                _newRemoteServerMessage = true;
                break;
            case VideoRackRemoteServer.VideoRackRemoteServerEventArgs.VideoRackRemoteServerEventTypes.TransportCommand:
                _newRemoteServerTransportCommand = new NewRemoteServerTransportCommand()
                {
                    IsNew = true,
                    TransportCommand = args.TransportCommand,
                    TimecodePreset = args.TimecodePreset,
                };
                break;
            case VideoRackRemoteServer.VideoRackRemoteServerEventArgs.VideoRackRemoteServerEventTypes.RecallPreset:
                _newRemoteServerRecallPreset = new NewRemoteServerRecallPreset()
                {
                    IsNew = true,
                    PresetIndex = args.Index
                };
                break;
            case VideoRackRemoteServer.VideoRackRemoteServerEventArgs.VideoRackRemoteServerEventTypes.NewEditList:
                _newEditList = true;
                break;
            case VideoRackRemoteServer.VideoRackRemoteServerEventArgs.VideoRackRemoteServerEventTypes.ClearPlaylist:
                _clearPlaylist = true;
                break;
        }
    }

    // Checks whether any VideoRackRemoteServer events have raised
    private IEnumerator RemoteServerPolling()
    {
        // Runs until the component is destroyed. Each tick handles pending flags in a fixed order
        // (error, message, connection state, transport, preset, edit list, clear playlist), so
        // commands that arrive together are raised in that order.
        while (true)
        {
            if (_newRemoteServerError == true)
            {
                _videoRackUI.Status.DisplayMessage("Vestal Remote Server error: " + _videoRackRemoteServer.LastError, true);
                _newRemoteServerError = false;
            }

            if (_newRemoteServerMessage == true)
            {
                _videoRackUI.Status.DisplayMessage("Vestal Remote Server message: " + _videoRackRemoteServer.Message);
                _newRemoteServerMessage = false;
            }

            if (_newRemoteServerConnectionState == true)
            {
                _videoRackUI.Status.DisplayMessage("Vestal  Remote Server " + _videoRackRemoteServer.ConnectionState.ToString());
                _newRemoteServerConnectionState = false;
            }

            if (_newRemoteServerTransportCommand.IsNew == true)
            {
                SendRemoteTransportCommand(_newRemoteServerTransportCommand.TransportCommand, _newRemoteServerTransportCommand.TimecodePreset);
                // Only IsNew is cleared; the command data stays but is not sent again.
                _newRemoteServerTransportCommand.IsNew = false;
            }

            if (_newRemoteServerRecallPreset.IsNew == true)
            {
                SendRemoteRecallPreset(_newRemoteServerRecallPreset.PresetIndex);
                _newRemoteServerRecallPreset.IsNew = false;
            }

            if (_newEditList == true)
            {
                // The edit list is read from the server now, not when the event fired.
                SendRemoteImportEditList(_videoRackRemoteServer.EditList);
                _newEditList = false;
            }

            if (_clearPlaylist == true)
            {
                SendRemoteClearPlaylist();
                _clearPlaylist = false;
            }
            
            yield return new WaitForSeconds(0.1f);
        }
    }

    /// <summary>
    /// Because this is public, other code can raise transport commands through the same event as
    /// the remote server. The object initializer adds TimecodePreset on top of the Transport
    /// constructor, and it stays null when not given.
    /// </summary>
    public void SendRemoteTransportCommand(TransportCommand transportCommand, string timecodePreset = null)
    {
        OnRemoteCommandRecieved(new RemoteEventArgs(
            RemoteEventArgs.RemoteCommandTypes.Transport, transportCommand) { TimecodePreset = timecodePreset });
    }

    /// <summary>
    /// presetIndex is passed on without a range check.
    /// </summary>
    public void SendRemoteRecallPreset(int presetIndex)
    {
        OnRemoteCommandRecieved(new RemoteEventArgs(
        RemoteEventArgs.RemoteCommandTypes.RecallPreset, presetIndex ));
    }

    private void SendRemoteImportEditList(List<ClipData> editList)
    {
        OnRemoteCommandRecieved(new RemoteEventArgs(
            RemoteEventArgs.RemoteCommandTypes.ImportEditList, editList ));
    }

    private void SendRemoteClearPlaylist()
    {
        OnRemoteCommandRecieved(new RemoteEventArgs(
            RemoteEventArgs.RemoteCommandTypes.ClearPlaylist ));
    }

    /// <summary>
    /// Detaches the handler so the server no longer calls into this component; Unity stops the
    /// polling coroutine along with it.
    /// </summary>
    private void OnDestroy()
    {
        _videoRackRemoteServer.VideoRackRemoteServerEvent -= OnVideoRackRemoteServerEvent;
    }
    #endregion
}

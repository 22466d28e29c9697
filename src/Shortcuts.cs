/*
 * Polls the keyboard each frame and maps key presses to rack actions. Escape leaves the program
 * monitor and closes the settings, Space toggles playback in timeline view, F1–F4, F8 and F9 send
 * transport commands through the remote server, F11 enters the monitor, Ctrl plus keypad 1–9
 * selects a module, and Ctrl+S saves the project. Focus is set from outside and suppresses only
 * Escape and Space, so those keys can be typed into input fields. The checks run only on frames
 * where some key went down.
 */
using System.Linq;
using UnityEngine;
using VideoUtilities;

/// <summary>
/// keyboard shortcuts
/// </summary>
public class Shortcuts : MonoBehaviour
{

    [SerializeField] private VideoRackUI _videoRackUI;
    [SerializeField] public VideoRackSettingsUI _videoRackSettingsUI;
    
    private bool _focus;
    
    /// <summary>
    /// determines if the focus is on the GUI e.g when a integer input field is selected 
    /// </summary>
    public bool Focus
    {
        get { return _focus; }
        set { _focus = value; }
    }

    private void Update()
    {
        // GetKey reports keys that are held, not just newly pressed ones. So while F1 is held, any
        // other key press sends Play again, and Ctrl only has to be held when the digit is
        // pressed.
        if (Input.anyKeyDown)
        {
            // Exit to PGM by pressing escape
            if (Input.GetKey(KeyCode.Escape) && !Focus)
            {
                _videoRackUI.MonitorUI.SetDisplayEnable(false);
            }

            // Close Settings pop up by pressing escape
            if (Input.GetKey(KeyCode.Escape) && !Focus)
                _videoRackSettingsUI.SetInterfaceDisplay(0);

            // KeyCode Space toggle play and pause
            if (Input.GetKey(KeyCode.Space) && !Focus && _videoRackUI.VideoRackData.ViewMode == VideoRack.VideoRackData.ViewModes.Timeline)
            {
                _videoRackUI.PlaylistEditorUI.PlayPause();
            }

            // The transport keys work regardless of Focus, even while an input field is being
            // edited.
            if (Input.GetKey(KeyCode.F1))
            {
                _videoRackUI.VideoRackRemoteServerUI.SendRemoteTransportCommand(VideoRack.TransportCommand.Play);
            }
            if (Input.GetKey(KeyCode.F2))
            {
                _videoRackUI.VideoRackRemoteServerUI.SendRemoteTransportCommand(VideoRack.TransportCommand.Pause);
            }
            if (Input.GetKey(KeyCode.F3))
            {
                _videoRackUI.VideoRackRemoteServerUI.SendRemoteTransportCommand(VideoRack.TransportCommand.Rewind);
            }
            if (Input.GetKey(KeyCode.F4))
            {
                _videoRackUI.VideoRackRemoteServerUI.SendRemoteTransportCommand(VideoRack.TransportCommand.Stop);
            }
            
            if (Input.GetKey(KeyCode.F8))
            {
                _videoRackUI.VideoRackRemoteServerUI.SendRemoteTransportCommand(VideoRack.TransportCommand.Record);
            }
            if (Input.GetKey(KeyCode.F9))
            {
                _videoRackUI.VideoRackRemoteServerUI.SendRemoteTransportCommand(VideoRack.TransportCommand.StopRecord);
            }
            // Enter PGM by pressing F11
            if (Input.GetKey(KeyCode.F11))
            {
                _videoRackUI.MonitorUI.SetDisplayEnable(true);
            }

            // Select a module by its index
            if (Input.GetKey(KeyCode.Keypad1))
            {
                // Either Control key works. Without Control, the keypad digits do nothing here.
                if (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl))
                    SelectModule(0);
            }

            if (Input.GetKey(KeyCode.Keypad2))
            {
                if (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl))
                    SelectModule(1);
            }

            if (Input.GetKey(KeyCode.Keypad3))
            {
                if (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl))
                    SelectModule(2);
            }

            if (Input.GetKey(KeyCode.Keypad4))
            {
                if (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl))
                    SelectModule(3);
            }

            if (Input.GetKey(KeyCode.Keypad5))
            {
                if (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl))
                    SelectModule(4);
            }
            if (Input.GetKey(KeyCode.Keypad6))
            {
                if (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl))
                    SelectModule(5);
            }
            if (Input.GetKey(KeyCode.Keypad7))
            {
                if (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl))
                    SelectModule(6);
            }
            if (Input.GetKey(KeyCode.Keypad8))
            {
                if (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl))
                    SelectModule(7);
            }
            if (Input.GetKey(KeyCode.Keypad9))
            {
                if (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl))
                    SelectModule(8);
            }

            // Ctrl+S saves the project even while an input field has focus.
            if (Input.GetKey(KeyCode.S))
            {
                if (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl))
                {
                    _videoRackUI.ProjectUI.SaveProject();
                }
            }
        }
    }

    private void SelectModule(int index)
    {
        // Comparing against a null count is false, so nothing happens without a project or module
        // list. Indices past the end are ignored: with three modules, Ctrl+Keypad5 (index 4) does
        // nothing.
        if (index < _videoRackUI.ProjectUI.ProjectData?.ModulesData?.Count)
        {
            _videoRackUI.ProjectUI.ProjectData.ModuleSelected = _videoRackUI.ProjectUI.ProjectData?.ModulesData[index];
        }
    }
}

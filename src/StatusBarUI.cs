using TMPro;
using UnityEngine;

/// <summary>
/// represents the status bar component.
/// </summary>
public class StatusBarUI : MonoBehaviour
{
    [SerializeField] private TMP_Text _textStatusBar;
    public void DisplayMessage(string message, bool warning = false)
    {
        // Warnings are shown in red, everything else in white.
        _textStatusBar.color = warning ? Color.red : Color.white;
        _textStatusBar.text = message;
    }
}

using UnityEngine;
using TMPro;

public class ForceRenderRateUI : MonoBehaviour
{
    [SerializeField] private TMP_Text _textLocked;

    private void Start()
    {
        // No custom rate, so with vSync off the target frame rate stays at the platform default of
        // -1.
        SetFramerate(0f, false);
    }

    public void SetFramerate(float framerate, bool cusomSync)
    {
        // Vérifie si la fréquence personnalisée est valide
        if (framerate < 0)
        {
            Debug.LogWarning("Framerate cannot be negative. Setting to 0.");
            framerate = 0;
        }

        // Applique les paramètres de Sync V
        if (QualitySettings.vSyncCount == 1)
        {
            // Force le taux de rafraîchissement à la fréquence personnalisée
            Application.targetFrameRate = (int)framerate;
            // On most platforms Unity ignores targetFrameRate while vSync is on.
            UpdateUIText(true, framerate);
        }
        // No branch changes vSyncCount to another value, so at most one branch runs per call.
        if (QualitySettings.vSyncCount == 0)
        {
            // Désactive Sync V
            QualitySettings.vSyncCount = 0;
            if (cusomSync)
            {
                // Force le taux de rafraîchissement à la valeur personnalisée
                Application.targetFrameRate = (int)framerate;
            }
            else
            {
                // Laisse Unity gérer le taux de rafraîchissement par défaut
                Application.targetFrameRate = -1;
            }
            UpdateUIText(false, 0);
        }
        // A vSyncCount of 3 or 4 matches no branch and leaves the settings and the text unchanged.
        if (QualitySettings.vSyncCount == 2)
        {
            // Force le taux de rafraîchissement à la fréquence personnalisée
            Application.targetFrameRate = (int)framerate;
            QualitySettings.vSyncCount = 2; // Synchronisation/2
            UpdateUIText(true, 2);
        }
    }

    /// <summary>
    /// The framerate argument is never read; isLocked and vSyncCount alone choose the text and
    /// colour.
    /// </summary>
    private void UpdateUIText(bool isLocked, float framerate)
    {
        if (_textLocked != null)
        {
            _textLocked.enabled = true;

            if (isLocked)
            {
                Debug.Log(">>>> framerate " + isLocked.ToString());
                _textLocked.text = "Sync";

                // Green for syncing every frame, yellow for syncing every second frame.
                if (QualitySettings.vSyncCount == 1)
                {
                    _textLocked.color = Color.green;
                }
                else
                {
                    _textLocked.color = Color.yellow;
                }
            }
            else
            {
                Debug.Log("ICI  " + QualitySettings.vSyncCount);
                _textLocked.text = "UnLocked";
                _textLocked.color = Color.red;
            }
        }
    }
}

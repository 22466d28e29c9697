using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The two mixer mode toggles (toggle1: soft mixer, toggle2: devices mixer). The panel of the
/// toggle that is on is brought to the front of its siblings.
/// </summary>
public class ToggleHierarchyOrder : MonoBehaviour
{
    public Toggle toggle1;
    public Toggle toggle2;
    public GameObject panel1;
    public GameObject panel2;

    private void Start()
    {
        toggle1.onValueChanged.AddListener(OnToggle1Changed);
        toggle2.onValueChanged.AddListener(OnToggle2Changed);
        UpdateOrder();
    }

    private void OnDestroy()
    {
        if (toggle1 != null)
        {
            toggle1.onValueChanged.RemoveListener(OnToggle1Changed);
        }
        if (toggle2 != null)
        {
            toggle2.onValueChanged.RemoveListener(OnToggle2Changed);
        }
    }

    private void OnToggle1Changed(bool isOn)
    {
        if (isOn)
        {
            BringToFront(panel1);
        }
    }

    private void OnToggle2Changed(bool isOn)
    {
        if (isOn)
        {
            BringToFront(panel2);
        }
    }

    private void UpdateOrder()
    {
        if (toggle1.isOn)
        {
            BringToFront(panel1);
        }
        else if (toggle2.isOn)
        {
            BringToFront(panel2);
        }
    }

    private static void BringToFront(GameObject panel)
    {
        if (panel != null)
        {
            panel.transform.SetAsLastSibling();
        }
    }
}

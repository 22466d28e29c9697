/*
 * Hides the assigned pop-up object whenever the button on this same game object is clicked.
 */
using UnityEngine;
using UnityEngine.UI;

public class ClosePopUp : MonoBehaviour
{
    [SerializeField]
    private GameObject _popUp;
    private Button _buttonClose;

    private void Awake()
    {
        _buttonClose = GetComponent<Button>();
    }
    private void Start()
    {
        _buttonClose.onClick.AddListener(() =>
        {
            _popUp.gameObject.SetActive(false);
        });
    }
}

/*
 * Hides the target object and destroys itself when clicked, through either a UI pointer click or a
 * collider mouse-up.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class DisableAnotherObject : MonoBehaviour, IPointerClickHandler
{
    public GameObject objectToDisable;

    public void OnPointerClick(PointerEventData eventData)
    {
        objectToDisable.SetActive(false);
        Destroy(this.gameObject);
    }

    private void OnMouseUp()
    {
        objectToDisable.SetActive(false);
        Destroy(this.gameObject);
    }
}

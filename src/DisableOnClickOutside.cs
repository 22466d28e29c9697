/*
 * While this object is enabled, it keeps a transparent mask canvas under the scene root. Clicking
 * the mask hides this object, so a click anywhere outside closes it; disabling the object destroys
 * the mask.
 */
using UnityEngine;
using UnityEngine.UI;

public class DisableOnClickOutside : MonoBehaviour
{
    GameObject _mask;

    void OnEnable()
    {
        //create a mask to close your container
        _mask = new GameObject();
        _mask.transform.parent = this.transform.root;
        _mask.name = gameObject.name + " - Mask";
        var canvas = _mask.AddComponent<Canvas>();
        canvas.overrideSorting = true;
        // Takes the nearest parent canvas's sorting order, so this object must sit under a Canvas
        // or this line throws.
        canvas.sortingOrder = GetComponentInParent<Canvas>().sortingOrder;
        canvas.enabled = false;
        var image = _mask.AddComponent<Image>();
        var invisible = Color.black;
        invisible.a = 0;
        image.color = invisible;
        var rectTransform = _mask.GetComponent<RectTransform>();
        rectTransform.anchorMin = new Vector2(0, 0);
        rectTransform.anchorMax = new Vector2(1, 1);
        rectTransform.offsetMin = new Vector2(0, 0);
        rectTransform.offsetMax = new Vector2(1, 1);
        // With stretched anchors, sizeDelta is added to the parent's size, so this replaces the
        // offsets above and enlarges the mask by the screen's dimensions.
        rectTransform.sizeDelta = new Vector2(Screen.width, Screen.height);
        _mask.AddComponent<GraphicRaycaster>();
        // Clicking the mask disables this object, which runs OnDisable, and also destroys the
        // mask.
        _mask.AddComponent<DisableAnotherObject>().objectToDisable = gameObject;

        _mask.transform.SetSiblingIndex(0);

        //show it on the next draw and catch new mouse input
        canvas.enabled = true;
    }

    void OnDisable()
    {
        Destroy(_mask.gameObject);
    }
}

/*
 * Removes its own game object a configurable number of seconds after it starts, with a single
 * coroutine wait.
 */
using System.Collections;
using UnityEngine;

public class AutoDestroyUI : MonoBehaviour
{
    [SerializeField] private float _timer = 3;

    private void Start()
    {
        StartCoroutine(nameof(WaitDestroy));
    }

    IEnumerator WaitDestroy()
    {
        yield return new WaitForSeconds(_timer);
        Destroy(this.gameObject);
    }
}

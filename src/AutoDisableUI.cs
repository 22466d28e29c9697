/*
 * Hides its GameObject a set number of seconds after each activation; deactivating stops the
 * pending wait, so re-enabling restarts the countdown.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AutoDisableUI : MonoBehaviour
{
    /// <summary>
    /// Delay in seconds, counted from each OnEnable.
    /// </summary>
    [SerializeField] float _timer = 3f;

    private void OnEnable()
    {
        StartCoroutine("WaitDisable");
    }
    IEnumerator WaitDisable()
    {
        yield return new WaitForSeconds(_timer);
        gameObject.SetActive(false);
    }

    private void OnDisable()
    {
        gameObject.SetActive(false);
    }
}

/*
 * Raises the whole running process to high priority once, when this component starts.
 */
using UnityEngine;
using System.Diagnostics;
using Process = System.Diagnostics.Process;

public class SetProcessPriority : MonoBehaviour
{
    void Start()
    {
        Process.GetCurrentProcess().PriorityClass = ProcessPriorityClass.High;
    }
}

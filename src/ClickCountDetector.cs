/*
 * Raises ClickCountDetectorEvent for pointer clicks, classed by the event system's click count as
 * single, double or multi. It also times pointer presses to catch two presses within 0.2 seconds.
 * Listeners get the kind of click and its screen position.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

public class ClickCountDetector : MonoBehaviour, IPointerClickHandler, IPointerDownHandler
{
    public class ClickCountDetectorEventArgs : EventArgs
    {
        public enum ClickCountDetectorEventTypes { Click, DoubleClick, MultiClick, };

        public ClickCountDetectorEventTypes ClickCountDetectorEventType { get; internal set; }
        public Vector2 Position { get; internal set; }

        public ClickCountDetectorEventArgs(ClickCountDetectorEventTypes clickCountDetectorEventType, Vector2 position)
        {
            ClickCountDetectorEventType = clickCountDetectorEventType;
            Position = position;
        }
    }

    /// <summary>
    /// Seconds allowed between two presses for the press-down path to treat them as a pair.
    /// </summary>
    private float timeBetweenTaps = 0.2f;
    private float firstTapTime;
    private bool doubleTapInitialized;

    public event EventHandler<ClickCountDetectorEventArgs> ClickCountDetectorEvent;
    protected virtual void OnClickCountDetectorEvent(ClickCountDetectorEventArgs args)
    {
        // With no subscribers, raising the event does nothing.
        if (ClickCountDetectorEvent != null)
            ClickCountDetectorEvent(this, args);
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        // The event system supplies clickCount; any count of three or more maps to MultiClick.
        switch (eventData.clickCount)
        {
            case 1:
                OnClickCountDetectorEvent(new ClickCountDetectorEventArgs(ClickCountDetectorEventArgs.ClickCountDetectorEventTypes.Click, eventData.position));
                break;
            case 2:
                OnClickCountDetectorEvent(new ClickCountDetectorEventArgs(ClickCountDetectorEventArgs.ClickCountDetectorEventTypes.DoubleClick, eventData.position));
                break;
            default:
                // A count of zero or less raises nothing.
                if (eventData.clickCount > 2)
                    OnClickCountDetectorEvent(new ClickCountDetectorEventArgs(ClickCountDetectorEventArgs.ClickCountDetectorEventTypes.MultiClick, eventData.position));
                break;
        }


    }

    public void OnPointerDown(PointerEventData eventData)
    {
        // Schedules SingleTap to clear the pair state once the window ends, so a lone press is
        // forgotten after 0.2 seconds.
        Invoke("SingleTap", timeBetweenTaps);

        if (!doubleTapInitialized)
        {
            doubleTapInitialized = true;
            firstTapTime = Time.time;
        }
        else
        {
            // A second press 0.1 s after the first is under 0.2, so it raises an event here. That
            // event uses the Click type, not DoubleClick, and comes in addition to anything
            // OnPointerClick raises.
            if (Time.time - firstTapTime < timeBetweenTaps)
            {
                // CancelInvoke by name drops every pending SingleTap, including the one scheduled
                // at the start of this call.
                CancelInvoke("SingleTap");
                DoubleTap();
                OnClickCountDetectorEvent(new ClickCountDetectorEventArgs(ClickCountDetectorEventArgs.ClickCountDetectorEventTypes.Click, eventData.position));
            }
        }
    }

    private void SingleTap()
    {
        doubleTapInitialized = false;
    }

    private void DoubleTap()
    {
        doubleTapInitialized = false;
    }
}

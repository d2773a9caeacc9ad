using UnityEngine;

/// <summary>
/// Sits on each AR image target and hands the target on when the AR camera sees or loses it.
/// </summary>
public class DefaultTrackableEventHandler : MonoBehaviour
{
    public static event System.Action<GameObject> foundTracker;
    public static event System.Action<GameObject> lostTracker;

    public void OnTrackingFound()
    {
        if (foundTracker != null)
        {
            foundTracker(gameObject);
        }
    }

    public void OnTrackingLost()
    {
        if (lostTracker != null)
        {
            lostTracker(gameObject);
        }
    }
}

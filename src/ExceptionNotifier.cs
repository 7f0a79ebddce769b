using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Handles annoucing any runtime errors to the player.
/// </summary>
public class ExceptionNotifier : MonoBehaviour {

    /// <summary>
    /// Static and shared across scenes; messages pile up in order until something calls GetLast.
    /// </summary>
    public static Queue<string> notifications = new Queue<string>();
    public static UnityEvent ThrowEvent = new UnityEvent();

    /// <summary>
    /// Send off an exception notification to the player that will pop up with an annoucement.
    /// </summary>
    /// <param name="error"> Error string from the exception. </param>
    public static void Throw(string error)
    {
        notifications.Enqueue(error);
        // Listeners are notified after enqueueing so they can dequeue the new message right away.
        ThrowEvent.Invoke();
    }

    /// <summary>
    /// Gets the earliest exception notification and removes it from the queue.
    /// </summary>
    /// <returns> Error string from the earliest notification. Null if there are none. </returns>
    public static string GetLast()
    {
        if(notifications.Count > 0) {
            return notifications.Dequeue();
        }
        return null;
    }

}

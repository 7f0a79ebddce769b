/*
 * Holds a confirmation message with the events to invoke on a positive or a negative answer.
 */
using UnityEngine;
using UnityEngine.Events;

public class ConfirmationItem : MonoBehaviour
{
    public string confirmationText;
    public UnityEvent positiveEvent;
    public UnityEvent negativeEvent;
}

/*
 * Builds a lookup from child object names to their ConfirmationItems in Awake. Dictionary.Add
 * throws if two children share a name.
 */
using System.Collections.Generic;
using UnityEngine;

public class ConfirmationsContainer : MonoBehaviour
{
    public Dictionary<string, ConfirmationItem> confirmations = new Dictionary<string, ConfirmationItem>();

    private void Awake()
    {
        ConfirmationItem[] cis = GetComponentsInChildren<ConfirmationItem>();
        foreach (ConfirmationItem ci in cis)
        {
            confirmations.Add(ci.transform.name, ci);
        }
    }
}

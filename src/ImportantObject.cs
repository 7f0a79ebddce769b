/*
 * Tags an object with a name string that hides the inherited Object.name; ObjectTeleporter
 * collects these.
 */
using UnityEngine;

public class ImportantObject : MonoBehaviour
{
    public new string name;
}

/*
 * Assigns materials to every MeshRenderer under root whose object name contains a replacement's
 * objectName, ignoring case. The root itself is included in the search.
 */
using System;
using UnityEngine;

public class MaterialReplacer : MonoBehaviour
{
    public Transform root;

    public MaterialReplacement[] replacements;

    public void ReplaceMaterials()
    {
        Transform[] children = root.GetComponentsInChildren<Transform>();

        for (int i = 0; i < children.Length; i++)
        {
            for (int j = 0; j < replacements.Length; j++)
            {
                // The match is a case-insensitive substring test, so "rock" matches "BigRock_01".
                // When several entries match, the later one in the array wins.
                if (children[i].name.ToLower().Contains(replacements[j].objectName.ToLower()))
                {
                    MeshRenderer mr = children[i].GetComponent<MeshRenderer>();
                    if (mr != null)
                    {
                        mr.sharedMaterial = replacements[j].material;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Pairs an object-name fragment with the material to apply, and is serializable so it can be
    /// edited in the Inspector.
    /// </summary>
    [Serializable]
    public class MaterialReplacement
    {
        public Material material;
        public string objectName;
    }
}

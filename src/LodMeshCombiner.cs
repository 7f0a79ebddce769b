/*
 * Merges the meshes of several LODGroups into one combined mesh per LOD level and installs them on
 * this object's own LODGroup. Level 0 goes on this object's MeshFilter, and each higher level goes
 * on a new child named "LOD_i". The source groups and their renderers are then switched off.
 * CombineMeshes passes the resulting meshes to each combiner in combinersSharedWith. Each of these
 * receives the same mesh instances through ReceiveSharedMeshes instead of combining again.
 * EnableRenderers switches the sources back on but leaves the combined meshes in place.
 */
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(MeshFilter))]
[RequireComponent(typeof(MeshRenderer))]
[RequireComponent(typeof(LODGroup))]
public class LodMeshCombiner : MonoBehaviour
{
    public LODGroup[] lodGroups;

    public LodMeshCombiner[] combinersSharedWith;

    public void CombineMeshes()
    {
        // With no source groups, nothing is combined and the existing setup stays as it is.
        if (lodGroups.Length == 0)
            return;

        // Transition heights come from this object's current LODs and need at least one entry;
        // when there are fewer heights than levels, the last height is reused, so with 2 heights,
        // level 2 uses index 1.
        LOD[] thisLods = GetComponent<LODGroup>().GetLODs();

        var lodHeights = new List<float>();
        for (int i = 0; i < thisLods.Length; i++)
        {
            lodHeights.Add(thisLods[i].screenRelativeTransitionHeight);
        }

        LODGroup thisLodGroup = GetComponent<LODGroup>();
        LODGroup firstLodGroup = lodGroups[0];

        LOD[] firstLods = firstLodGroup.GetLODs();

        var combinedLods = new List<LOD>();

        // Existing children are listed before any new ones are created, so earlier "LOD_i"
        // children are destroyed later while the ones made in this call stay.
        var childObjs = new List<GameObject>();
        foreach(Transform child in transform)
        {
            childObjs.Add(child.gameObject);
        }

        Mesh[] sharingMeshes = new Mesh[firstLods.Length];

        // The level count comes from the first group; every other group must have at least that
        // many levels, each with a first renderer that has a MeshFilter.
        for (int i = 0; i < firstLods.Length; i++)
        {
            var combine = new List<CombineInstance>();

            for (int j = 0; j < lodGroups.Length; j++)
            {
                CombineInstance combineInstance = new CombineInstance();

                Renderer rend = lodGroups[j].GetLODs()[i].renderers[0];

                combineInstance.mesh = rend.GetComponent<MeshFilter>().sharedMesh;
                // This matrix brings each source mesh from its own space into this object's local
                // space, so the combined mesh lines up under this transform.
                combineInstance.transform = transform.worldToLocalMatrix * rend.transform.localToWorldMatrix;
                combine.Add(combineInstance);
            }

            Mesh mesh = new Mesh();
            // Submeshes are merged into one, which is why every level uses this object's single
            // material.
            mesh.CombineMeshes(combine.ToArray(), true, true);
            mesh.name = combine[0].mesh.name + " Combined LOD_" + i.ToString();

            if (i == 0)
            {
                GetComponent<MeshFilter>().sharedMesh = mesh;
                combinedLods.Add(new LOD(lodHeights[Mathf.Min(i, lodHeights.Count - 1)], new Renderer[] { GetComponent<Renderer>() }));
            }
            else
            {
                Transform combinedObj = new GameObject("LOD_" + i.ToString(), new System.Type[] {typeof(MeshFilter), typeof(MeshRenderer)}).transform;
                combinedObj.SetParent(transform, false);
                // New level objects copy this object's material so that all levels render alike.
                combinedObj.GetComponent<MeshRenderer>().sharedMaterial = GetComponent<MeshRenderer>().sharedMaterial;
                combinedObj.GetComponent<MeshFilter>().sharedMesh = mesh;

                combinedLods.Add(new LOD(lodHeights[Mathf.Min(i, lodHeights.Count - 1)], new Renderer[] { combinedObj.GetComponent<Renderer>() }));
            }

            sharingMeshes[i] = mesh;
        }

        thisLodGroup.SetLODs(combinedLods.ToArray());
        thisLodGroup.RecalculateBounds();

        for (int i = 0; i < childObjs.Count; i++)
        {
            // DestroyImmediate is used so the change also takes effect while editing.
            DestroyImmediate(childObjs[i]);
        }

        for (int i = 0; i < lodGroups.Length; i++)
        {
            LOD[] lodRends = lodGroups[i].GetLODs();

            for (int j = 0; j < lodRends.Length; j++)
            {
                // Only the first renderer of each source level is switched off, matching the
                // renderer used for combining.
                lodRends[j].renderers[0].enabled = false;
            }
            lodGroups[i].enabled = false;
        }

        if (combinersSharedWith.Length > 0)
        {
            for (int i = 0; i < combinersSharedWith.Length; i++)
            {
                // The shared combiners get these exact mesh objects, so they show the same
                // geometry without combining again.
                combinersSharedWith[i].ReceiveSharedMeshes(sharingMeshes);
            }
        }
    }

    public void EnableRenderers()
    {
        for (int i = 0; i < lodGroups.Length; i++)
        {
            LOD[] lodRends = lodGroups[i].GetLODs();

            for (int j = 0; j < lodRends.Length; j++)
            {
                // This re-enables the sources but does not remove the combined meshes or the LOD
                // setup on this object.
                lodRends[j].renderers[0].enabled = true;
            }
            lodGroups[i].enabled = true;
        }
    }

    public void ReceiveSharedMeshes(Mesh[] meshes)
    {
        if (lodGroups.Length == 0)
            return;

        LOD[] thisLods = GetComponent<LODGroup>().GetLODs();

        var lodHeights = new List<float>();
        for (int i = 0; i < thisLods.Length; i++)
        {
            lodHeights.Add(thisLods[i].screenRelativeTransitionHeight);
        }

        LODGroup thisLodGroup = GetComponent<LODGroup>();
        LODGroup firstLodGroup = lodGroups[0];

        LOD[] firstLods = firstLodGroup.GetLODs();

        var combinedLods = new List<LOD>();

        // The shared meshes are used only when their count matches this combiner's first source
        // group, which prevents a mismatched level layout.
        if (firstLods.Length != meshes.Length)
            return;

        var childObjs = new List<GameObject>();
        foreach (Transform child in transform)
        {
            childObjs.Add(child.gameObject);
        }

        // This builds the same level layout as CombineMeshes, using the received meshes in place
        // of new ones.
        for (int i = 0; i < firstLods.Length; i++)
        {
            if (i == 0)
            {
                GetComponent<MeshFilter>().sharedMesh = meshes[i];
                combinedLods.Add(new LOD(lodHeights[Mathf.Min(i, lodHeights.Count - 1)], new Renderer[] { GetComponent<Renderer>() }));
            }
            else
            {
                Transform combinedObj = new GameObject("LOD_" + i.ToString(), new System.Type[] { typeof(MeshFilter), typeof(MeshRenderer) }).transform;
                combinedObj.SetParent(transform, false);
                combinedObj.GetComponent<MeshRenderer>().sharedMaterial = GetComponent<MeshRenderer>().sharedMaterial;
                combinedObj.GetComponent<MeshFilter>().sharedMesh = meshes[i];

                combinedLods.Add(new LOD(lodHeights[Mathf.Min(i, lodHeights.Count - 1)], new Renderer[] { combinedObj.GetComponent<Renderer>() }));
            }
        }

        thisLodGroup.SetLODs(combinedLods.ToArray());
        thisLodGroup.RecalculateBounds();

        for (int i = 0; i < childObjs.Count; i++)
        {
            DestroyImmediate(childObjs[i]);
        }

        // Its own source groups are switched off just as they are after a local combine.
        for (int i = 0; i < lodGroups.Length; i++)
        {
            LOD[] lodRends = lodGroups[i].GetLODs();

            for (int j = 0; j < lodRends.Length; j++)
            {
                lodRends[j].renderers[0].enabled = false;
            }
            lodGroups[i].enabled = false;
        }
    }

    private void OnDrawGizmosSelected()
    {
        if (combinersSharedWith != null)
        {
            Gizmos.color = Color.magenta;
            for (int i = 0; i < combinersSharedWith.Length; i++)
            {
                Gizmos.DrawLine(transform.position, combinersSharedWith[i].transform.position);
            }
        }
    }
}

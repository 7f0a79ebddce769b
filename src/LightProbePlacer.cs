/*
 * Requires a MeshFilter and a LightProbeGroup alongside it and holds a mesh reference without
 * logic.
 */
using UnityEngine;

[RequireComponent(typeof(MeshFilter))]
[RequireComponent(typeof(LightProbeGroup))]
public class LightProbePlacer : MonoBehaviour
{
    public Mesh mesh;
}

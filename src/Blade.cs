/*
 * Asset holding a blade's meshes, material list, spin colours and the upgrade properties that come
 * with it.
 */
using UnityEngine;

[CreateAssetMenu]
public class Blade : ScriptableObject
{
    [Header("Meshes")]
    public Mesh blade;
    public Mesh bladeSoft;

    [Header("Materials")]
    public Material[] mats;
    public Color spinHairAlbedo;
    public Color spinHairEmission;
    public Color spinBladeAlbedo;
    public Color spinBladeEmission;

    [Header("Properties")]
    public CharacterUpgrade props;
}

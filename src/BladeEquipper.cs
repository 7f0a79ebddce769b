/*
 * Applies a Blade asset's meshes, materials and spin colours to a character's renderers, once at
 * Start and again whenever EquipBlade is called. The main blade mesh is always swapped. Angel
 * characters stop there, while others also get materials, the soft mesh and recoloured spin
 * materials.
 */
using UnityEngine;

public class BladeEquipper : MonoBehaviour
{
    public Blade blade;

    public bool isAngel = false;
    public bool isGhost = false;

    public MeshRenderer bladeRend;
    public MeshRenderer bladeSoftRend;
    public Material spinHairMat;
    public Material spinBladeMat;
    public Material spinParticleMat;
    public Material spinParticleMat2;
    public Material spinParticleMat3;
    public Material spinParticleHeadMat;
    public Material ghostMat;

    // Start is called before the first frame update
    void Start()
    {
        EquipBlade(blade);
    }

    public void EquipBlade(Blade bladeEquipped)
    {
        // A null blade leaves the current look untouched, so Start with no blade assigned changes
        // nothing.
        if (bladeEquipped == null) return;

        bladeRend.GetComponent<MeshFilter>().sharedMesh = bladeEquipped.blade;

        if(!isAngel)
        {
            if (isGhost)
			{
                // Ghosts keep the blade's material slot count but fill every slot with ghostMat,
                // so each submesh still gets a material.
                Material[] bladeMats = new Material[bladeEquipped.mats.Length];
                for (int i = 0; i < bladeMats.Length; i++)
                {
                    bladeMats[i] = ghostMat;
                }
                bladeRend.sharedMaterials = bladeMats;
            }
			else
			{
                bladeRend.sharedMaterials = bladeEquipped.mats;
            }

            bladeSoftRend.GetComponent<MeshFilter>().sharedMesh = bladeEquipped.bladeSoft;

            // SetColor changes these Material objects themselves, so anything else rendering with
            // them changes too. Hair colours go to the hair, second-particle and head-particle
            // materials, and blade colours to the rest.
            spinHairMat.SetColor("_Color", bladeEquipped.spinHairAlbedo);
            spinHairMat.SetColor("_EmissionColor", bladeEquipped.spinHairEmission);
            spinBladeMat.SetColor("_Color", bladeEquipped.spinBladeAlbedo);
            spinBladeMat.SetColor("_EmissionColor", bladeEquipped.spinBladeEmission);
            spinParticleMat.SetColor("_Color", bladeEquipped.spinBladeAlbedo);
            spinParticleMat.SetColor("_EmissionColor", bladeEquipped.spinBladeEmission);
            spinParticleMat2.SetColor("_Color", bladeEquipped.spinHairAlbedo);
            spinParticleMat2.SetColor("_EmissionColor", bladeEquipped.spinHairEmission);
            spinParticleMat3.SetColor("_Color", bladeEquipped.spinBladeAlbedo);
            spinParticleMat3.SetColor("_EmissionColor", bladeEquipped.spinBladeEmission);
            spinParticleHeadMat.SetColor("_Color", bladeEquipped.spinHairAlbedo);
            spinParticleHeadMat.SetColor("_EmissionColor", bladeEquipped.spinHairEmission);
        }
    }
}

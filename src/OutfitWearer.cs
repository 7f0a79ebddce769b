/*
 * Applies a CharacterOutfit's meshes and materials to the character's renderers, starting with
 * startOutfit in Start. Angels receive only the smooth body and head-gear meshes. Ghosts receive
 * the outfit meshes with ghostMat in every material slot. Other characters receive the outfit's
 * own materials. Angels are skipped for the rest: spin-material colours, shoe height on
 * CharacterAnimation, and LooseSwinger components switched off on hair transforms named by the
 * outfit.
 */
using UnityEngine;

public class OutfitWearer : MonoBehaviour
{
	public CharacterOutfit startOutfit;
	[System.NonSerialized]
	public CharacterOutfit currentOutfit;

	public bool isAngel = false;
	public bool isGhost = false;

	public Transform head;

	public SkinnedMeshRenderer bodyMesh;
	public SkinnedMeshRenderer faceMesh;
	public MeshFilter headGearMesh;
	public MeshRenderer headGearRend;
	public SkinnedMeshRenderer damageMesh;

	public Material spinHeadMat;
	public Material spinTorsoMat;
	public Material spinLegsMat;

	public Material ghostMat;

	private void Start()
	{
		ApplyOutfit(startOutfit);
	}

	public void ApplyOutfit(CharacterOutfit outfit)
	{
		// A null outfit leaves currentOutfit and all renderers unchanged.
		if (outfit == null)
			return;

		currentOutfit = outfit;
		if (!isAngel)
		{
			bodyMesh.sharedMesh = outfit.body;
			faceMesh.sharedMesh = outfit.face;
			headGearMesh.sharedMesh = outfit.headGear;
			damageMesh.sharedMesh = outfit.smoothBody;

			if(!isGhost)
			{
				bodyMesh.sharedMaterials = outfit.BodyMats;
				faceMesh.sharedMaterials = outfit.FaceMats;
				headGearRend.sharedMaterials = outfit.HeadGearMats;
			}
			else
			{
				// The arrays are sized to the outfit's slot counts so every submesh gets ghostMat.
				Material[] bodyMats = new Material[outfit.BodyMats.Length];
				Material[] faceMats = new Material[outfit.FaceMats.Length];
				Material[] headGearMats = new Material[outfit.HeadGearMats.Length];

				for(int i = 0; i < bodyMats.Length; i++)
				{
					bodyMats[i] = ghostMat;
				}
				for(int i = 0; i < faceMats.Length; i++)
				{
					faceMats[i] = ghostMat;
				}
				for(int i = 0; i < headGearMats.Length; i++)
				{
					headGearMats[i] = ghostMat;
				}

				bodyMesh.sharedMaterials = bodyMats;
				faceMesh.sharedMaterials = faceMats;
				headGearRend.sharedMaterials = headGearMats;
			}


			// SetColor changes the referenced Material assets themselves, so every renderer
			// sharing these materials picks up the new colours.
			spinHeadMat.SetColor("_Color", outfit.spinHeadAlbedo);
			spinHeadMat.SetColor("_EmissionColor", outfit.spinHeadEmission);

			spinTorsoMat.SetColor("_Color", outfit.spinTorsoAlbedo);
			spinTorsoMat.SetColor("_EmissionColor", outfit.spinTorsoEmission);

			spinLegsMat.SetColor("_Color", outfit.spinLegsAlbedo);
			spinLegsMat.SetColor("_EmissionColor", outfit.spinLegsEmission);

			// Requires a CharacterAnimation component on the same GameObject.
			GetComponent<CharacterAnimation>().shoeHeight = outfit.shoeHeight;

			// disable hair blades
			DisableHair(head, outfit.disabledHair);
		}
		else
		{
			bodyMesh.sharedMesh = outfit.smoothBody;
			headGearMesh.sharedMesh = outfit.smoothHeadGear;
		}
	}

	/// <summary>
	/// Depth-first over all descendants. A child's subtree is handled before its own name is
	/// compared. Names must match exactly, and transforms without a LooseSwinger are ignored.
	/// </summary>
	private void DisableHair(Transform parent, string[] hairNames)
	{
		foreach (Transform child in parent)
		{
			DisableHair(child, hairNames);
			foreach (string hairName in hairNames)
			{
				if (child.name == hairName)
				{
					LooseSwinger swing = child.GetComponent<LooseSwinger>();
					if (swing != null) swing.enabled = false;
				}
			}
		}
	}
}

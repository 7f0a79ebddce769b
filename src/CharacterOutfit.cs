/*
 * A ScriptableObject asset describing one outfit: body, headgear and face meshes with their
 * materials, per-part spin-blur colors, a shoe height and disabled hair names. CreateAssetMenu
 * lets it be created from the editor's Create menu.
 */
using UnityEngine;

[CreateAssetMenu]
public class CharacterOutfit : ScriptableObject {

	[Header("Meshes")]
	public Mesh body;
	public Mesh headGear;
	public Mesh face;
	public Mesh smoothBody;
	public Mesh smoothHeadGear;

	[Header("Materials")]
	public Material[] BodyMats;
	public Material[] HeadGearMats;
	public Material[] FaceMats;

	[Header("Spin Blur")]
	public Color spinHeadAlbedo;
	public Color spinHeadEmission;
	public Color spinTorsoAlbedo;
	public Color spinTorsoEmission;
	public Color spinLegsAlbedo;
	public Color spinLegsEmission;

	[Header("Properties")]
	public float shoeHeight;
	public string[] disabledHair;
}

/*
 * Chooses a mesh for a skinned renderer from the list of body zones marked as covered. SetSkin
 * folds this component's covered zones into one bit mask. It then compares that mask with the mask
 * each SkinMesh builds from its own zone array, and assigns the matching entry's mesh as the
 * renderer's shared mesh. Start runs it once, after Awake has fetched the renderer.
 */
using System.Collections.Generic;
using UnityEngine;

public class CharacterSkin : MonoBehaviour
{
    /// <summary>
    /// Each zone is its own power of two, so any set of zones ORs into one int without overlap:
    /// Feet plus Thighs gives 1 | 8 = 9, and listing a zone twice sets the same bit again.
    /// </summary>
    public enum SkinZones{
        None = 0,
        Feet = 1,
        Ankles = 2,
        Calves = 4,
        Thighs = 8,
        Pelvis = 16,
        Midsection = 32,
        Torso = 64,
        Shoulders = 128,
        UpperArms = 256,
        ForeArms = 512,
        Wrists = 1024,
        Hands = 2048,
        Neck = 4096,
        Jaw = 8192,
        Eyes = 16384,
        Ears = 32768,
        Scalp = 65536
    }

    private SkinnedMeshRenderer rend;
    private int skinVal = 0;
    public SkinMesh[] skins;
    public List<SkinZones> coveredSkins;

    private void Awake() {
        rend = GetComponent<SkinnedMeshRenderer>();
    }

    public void SetSkin(){
        skinVal = 0;
        foreach( SkinZones skin in coveredSkins){
            skinVal |= (int)skin;
        }
        Debug.Log("Skin: " + skinVal);

        // Only an exact mask match counts. If no entry matches, i stays 0 and the first mesh is
        // used; if several match, the last one wins.
        var i = 0;
        for( int j = 0 ; j < skins.Length ; j++ ){
            if(skinVal == skins[j].GetSkinVal()){
                i = j;
            }
        }
        rend.sharedMesh = skins[i].mesh;
    }

	// Use this for initialization
	void Start () {
        SetSkin();
	}

    [System.Serializable]
    public class SkinMesh
    {
        public Mesh mesh;
        public SkinZones[] coveredSkins;

        public int GetSkinVal(){
            int v = 0;
            foreach(SkinZones skin in coveredSkins){
                v |= (int)skin;
            }
            Debug.Log("Skin mesh: " + v);
            return v;
        }
    }

}

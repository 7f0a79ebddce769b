/*
 * Reattaches clothing rigs and head gear to the character's skeleton in Awake. Each clothing
 * transform is matched by name to a transform under this object, moved under it and snapped to its
 * pose. Head gear is simply moved under the head.
 */
using UnityEngine;

public class ClothingParenter : MonoBehaviour
{
    public Transform head;
    public Transform[] clothes;
    public Transform[] headGear;

    private void Awake() {
        Transform[] bones = GetComponentsInChildren<Transform>(true);
        for(int i = 0 ; i < clothes.Length ; i++){
            Transform[] clothBones = clothes[i].GetComponentsInChildren<Transform>(true);
            for( int j = 0 ; j < clothBones.Length ; j++){
                for( int k = 0 ; k < bones.Length ; k++){
                    // The identity check skips a transform matching itself, which happens when the
                    // clothing already sits under this object. If several transforms share the
                    // name, the last match in the array becomes the parent.
                    if(clothBones[j] != bones[k] && clothBones[j].name.Equals(bones[k].name)){
                        clothBones[j].parent = bones[k];
                        clothBones[j].localPosition = Vector3.zero;
                        clothBones[j].localRotation = Quaternion.identity;
                        clothBones[j].localScale = Vector3.one;
                    }
                }
            }
        }

        // Setting parent keeps the world rotation, and this loop leaves it as is; only position
        // and scale are reset.
        for( int j = 0 ; j < headGear.Length ; j++){
            headGear[j].parent = head;
            headGear[j].localPosition = Vector3.zero;
            headGear[j].localScale = Vector3.one;
        }
    }
}

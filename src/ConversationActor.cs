/*
 * Scene actor found by profile; camSetup anchors its camera.
 */
using UnityEngine;

public class ConversationActor : MonoBehaviour
{
    public ConversationActorProfile profile;
    public Transform camSetup;
    public Animator anim;
}

/*
 * Asset identifying a conversation actor and its displayed name.
 */
using UnityEngine;

[CreateAssetMenu]
public class ConversationActorProfile : ScriptableObject
{
    public string actorName;
}

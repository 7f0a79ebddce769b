/*
 * One dialogue line: the two actors shown, the speaker, each side's emote, the text, silence, and
 * an optional item for the item camera.
 */
using UnityEngine;

[CreateAssetMenu]
public class ConversationPiece : ScriptableObject
{
    public ConversationActorProfile actor0;
    public ConversationActorProfile actor1;
    public int speaker;
    public Conversation.EmoteAnim emote0 = Conversation.EmoteAnim.Neutral;
    public Conversation.EmoteAnim emote1 = Conversation.EmoteAnim.Neutral;
    public string dialogue;
    public bool silent;
    public GameObject item;
    public int itemDir;
}

/*
 * Dialogue asset holding an ordered list of pieces and an optional confirmation key. It also maps
 * emotes to Animator state names.
 */
using UnityEngine;
using UnityEngine.Events;
using System.Collections.Generic;

[CreateAssetMenu]
public class Conversation : ScriptableObject
{
    public List<ConversationPiece> pieces;

    /// <summary>
    /// ConversationManager looks this key up in ConfirmationsContainer at the end; an empty key
    /// skips confirmation.
    /// </summary>
    public string confirmationKey;

    public enum EmoteAnim
    {
        None,
        Neutral,
        Happy,
        Sad,
        Angry,
        Curious,
        Sus,
        Impressed,
        Shy
    }

    /// <summary>
    /// Each emote maps to an "EmoteTalk…" state. Angry maps to "EmoteTalkMad", and None or any
    /// unlisted value falls back to neutral.
    /// </summary>
    public static string EmoteToAnimation(EmoteAnim emote)
    {
        switch (emote)
        {
            case EmoteAnim.Neutral:
                {
                    return "EmoteTalkNeutral";
                }
            case EmoteAnim.Happy:
                {
                    return "EmoteTalkHappy";
                }
            case EmoteAnim.Sad:
                {
                    return "EmoteTalkSad";
                }
            case EmoteAnim.Angry:
                {
                    return "EmoteTalkMad";
                }
            case EmoteAnim.Curious:
                {
                    return "EmoteTalkCurious";
                }
            case EmoteAnim.Sus:
                {
                    return "EmoteTalkSus";
                }
            case EmoteAnim.Impressed:
                {
                    return "EmoteTalkImpressed";
                }
            case EmoteAnim.Shy:
                {
                    return "EmoteTalkShy";
                }
            case EmoteAnim.None:
            default:
                {
                    return "EmoteTalkNeutral";
                }
        }
    }
}

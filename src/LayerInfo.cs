/*
 * Collects the project's layer and tag names in one place. Each layer property resolves its name
 * to an index through LayerMask.NameToLayer on every access, with no caching. That call returns -1
 * when no layer of that name is defined in the project. Because the name fields are public, static
 * and mutable, assigning one changes what the matching property returns from then on. Tags are
 * kept only as strings and are never looked up here.
 */
using UnityEngine;

// Used for easier access of layer info and layer masks
public class LayerInfo
{
    /*
     * Layers
     */
    public static int defaultLayer
    {
        // Resolved on each read, so callers in hot paths may want to store the result; the value
        // only changes if defaultLayerName is reassigned.
        get
        {
            // To build a mask for physics queries from this index, shift it: for example, index 8
            // gives 1 << 8 = 256.
            return LayerMask.NameToLayer(defaultLayerName);
        }
    }

    public static int playerLayer
    {
        get
        {
            return LayerMask.NameToLayer(playerLayerName);
        }
    }

    public static int enemyLayer
    {
        get
        {
            return LayerMask.NameToLayer(enemyLayerName);
        }
    }

    public static int waterLayer
    {
        get
        {
            return LayerMask.NameToLayer(waterLayerName);
        }
    }

    public static int uiLayer
    {
        get
        {
            return LayerMask.NameToLayer(uiLayerName);
        }
    }

    public static int loosePartLayer
    {
        get
        {
            return LayerMask.NameToLayer(loosePartLayerName);
        }
    }
    
    public static int HiddenLayer
    {
        get
        {
            return LayerMask.NameToLayer(hiddenLayerName);
        }
    }

    public static int PostProcessingExcludeConversationsLayer
    {
        get
        {
            return LayerMask.NameToLayer(postProcessingExludeConversationsLayerName);
        }
    }

    public static int conversationItemLayer
    {
        get
        {
            return LayerMask.NameToLayer(conversationItemLayerName);
        }
    }

    public static int conversationParticipantLeftLayer
    {
        get
        {
            return LayerMask.NameToLayer(conversationParticipantLeftLayerName);
        }
    }

    public static int conversationParticipantRightLayer
    {
        get
        {
            return LayerMask.NameToLayer(conversationParticipantRightLayerName);
        }
    }

    public static string defaultLayerName = "Default";

    public static string playerLayerName = "Player";

    public static string enemyLayerName = "Enemies";

    public static string waterLayerName = "Water";

    public static string uiLayerName = "UI";

    public static string loosePartLayerName = "Loose Parts";

    public static string hiddenLayerName = "Hidden";

    /// <summary>
    /// The property above reads this field, so the field name must stay as written here even though
    /// the layer string differs.
    /// </summary>
    public static string postProcessingExludeConversationsLayerName = "PostProcessingExcludeConversations";

    public static string conversationItemLayerName = "ConversationItem";

    public static string conversationParticipantLeftLayerName = "ConversationParticipantLeft";

    public static string conversationParticipantRightLayerName = "ConversationParticipantRight";

    /*
     * Tags
     */
    public static string noTag = "Untagged";

    /// <summary>
    /// Tag strings must match the names defined in the project's tag settings exactly, including
    /// spaces as in "Velocity Point" and "Enemy Space".
    /// </summary>
    public static string damageTag = "Damage";

    public static string deathTag = "Death";

    public static string velPointTag = "Velocity Point";

    public static string playerSpinTag = "Spin";

    public static string playerDashTag = "Dash";

    public static string enemySpaceTag = "Enemy Space";

    public static string waterTag = "Water";
}

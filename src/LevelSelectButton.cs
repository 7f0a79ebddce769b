using UnityEngine;

/// <summary>
/// Added to level select map buttons to determine name of level.
/// </summary>
public class LevelSelectButton : MonoBehaviour {

    /// <summary>
    /// Name of level that map button represents.
    /// </summary>
    public string levelName;

}

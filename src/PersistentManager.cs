/*
 * Creates save directories on Awake, kept alive across scene loads. It creates "Ghosts", each
 * directory listed in createDirectories and a folder under Ghosts for each level name. A static
 * reference gives access to its components.
 */
using UnityEngine;

public class PersistentManager : MonoBehaviour
{
    public static PersistentManager instance; // Global

    public string[] createDirectories;
    public string[] levelNames;

    void Awake()
    {
        instance = this;
        DontDestroyOnLoad(gameObject);

        SaveManager.CreateDirectory("Ghosts");

        for (int i = 0; i < createDirectories.Length; i++)
        {
            SaveManager.CreateDirectory(createDirectories[i]);
        }

        for (int i = 0; i < levelNames.Length; i++)
        {
            SaveManager.CreateDirectory("Ghosts/" + levelNames[i]);
        }
    }

    public static T GetPersistentComponent<T>()
    {
        if(instance == null)
        {
            // Returns default(T), which is null for component types, when no persistent manager
            // exists yet.
            return default(T);
        }

        return instance.GetComponent<T>();
    }
}

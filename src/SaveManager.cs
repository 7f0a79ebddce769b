/*
 * Static helpers that write and read one object per file in the persistent data folder, named by
 * the given name plus a fixed extension. Data is stored either as BinaryFormatter output or as
 * JsonUtility text. Each call reports success as a bool and catches exceptions. Loads fall back to
 * a new T on failure, flag a missing file separately, and log errors only in the editor. Binary
 * loads resolve types through DataBinder.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine;

public class SaveManager : MonoBehaviour {
  public static bool SaveData<T> (T data, string fileName) {
    bool success = true;
    FileStream file = null;

    try {
      BinaryFormatter bf = new BinaryFormatter();
      // FileMode.Create replaces any existing file with that name.
      file = new FileStream(Application.persistentDataPath + "/" + fileName + ".razorlocks", FileMode.Create);
      bf.Serialize(file, data);
    }
    catch (Exception e) {
      success = false;
      if (Application.isEditor) {
        Debug.LogWarning("Failed to save data: " + e.Message);
      }
    }
    finally {
      // The stream is closed on both the success and the failure path.
      if (file != null)
        file.Close();
    }

    return success;
  }

  public static bool LoadData<T> (out T data, string fileName, out bool fileNotFound) where T : new () {
    bool success = true;
    fileNotFound = false;
    FileStream file = null;

    try {
      // FileMode.Open throws FileNotFoundException when the file is absent, which sets
      // fileNotFound below.
      file = new FileStream(Application.persistentDataPath + "/" + fileName + ".razorlocks", FileMode.Open);
      BinaryFormatter bf = new BinaryFormatter();
      // Every type named in the stream is resolved through DataBinder. An unlisted type throws,
      // and the load fails.
      bf.Binder = new DataBinder();
      data = (T)bf.Deserialize(file);
    }
    catch (Exception e) {
      success = false;
      if (e is FileNotFoundException) {
        fileNotFound = true;
      }
      // The out parameter must be assigned on every path, so a failed load yields a freshly
      // constructed T.
      data = new T();
      
      if (Application.isEditor) {
        Debug.LogWarning("Failed to load data: " + e.Message);
      }
    }
    finally {
      if (file != null)
        file.Close();
    }

    return success;
  }

  public static bool SaveDataJson<T> (T data, string fileName) {
    // Writes compact JSON.
    return SaveDataJson<T>(data, fileName, false);
  }

  public static bool SaveDataJson<T> (T data, string fileName, bool pretty) {
    bool success = true;

    try {
      string json = JsonUtility.ToJson(data, pretty);
      // WriteAllText creates or overwrites the file.
      File.WriteAllText(Application.persistentDataPath + "/" + fileName + ".razorlocks", json);
    }
    catch (Exception e) {
      success = false;
      if (Application.isEditor) {
        Debug.LogWarning("Failed to save data: " + e.Message);
      }
    }

    return success;
  }

  public static bool LoadDataJson<T> (out T data, string fileName, out bool fileNotFound) where T : new() {
    bool success = true;
    fileNotFound = false;

    try {
      string json = File.ReadAllText(Application.persistentDataPath + "/" + fileName + ".razorlocks");
      // JsonUtility fills a new instance of T from the text. A malformed file throws and falls
      // into the catch.
      data = (T)JsonUtility.FromJson(json, typeof(T));
    }
    catch (Exception e) {
      success = false;
      if (e is FileNotFoundException) {
        fileNotFound = true;
      }
      data = new T();

      if (Application.isEditor) {
        Debug.LogWarning("Failed to load data: " + e.Message);
      }
    }

    return success;
  }

  public static void CreateDirectory (string name) {
    // Creates any missing folders in the path and does nothing if the folder already exists.
    Directory.CreateDirectory(Application.persistentDataPath + "/" + name);
  }
}
/// <summary>
/// Maps a serialized assembly and type name to a type only when both match exactly one of the four
/// listed types. Anything else throws ArgumentOutOfRangeException, which makes LoadData return
/// false with a default T.
/// </summary>
class DataBinder : SerializationBinder {
  public override System.Type BindToType (string assemblyName, string typeName) {
    if (assemblyName == typeof(GraphicsSettings).Assembly.FullName && typeName == typeof(GraphicsSettings).FullName) {
      return typeof(GraphicsSettings);
    }
    else if (assemblyName == typeof(AudioSettings).Assembly.FullName && typeName == typeof(AudioSettings).FullName) {
      return typeof(AudioSettings);
    }
    else if (assemblyName == typeof(InputSettings).Assembly.FullName && typeName == typeof(InputSettings).FullName) {
      return typeof(InputSettings);
    }
    else if (assemblyName == typeof(InputStream).Assembly.FullName && typeName == typeof(InputStream).FullName) {
      return typeof(InputStream);
    }
    else throw new ArgumentOutOfRangeException();
  }
}

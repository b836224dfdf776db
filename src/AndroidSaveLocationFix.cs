using System.IO;
using UnityEngine;

/// <summary>
/// Android builds have kept their saves either in the app's internal files folder or in its
/// folder on external storage. When the save log is missing from the current persistent data
/// folder, the saves are copied over from the other location.
/// </summary>
public static class AndroidSaveLocationFix
{
    const string LOG_FILE = "Save_Log.exe";

    /// <summary>
    /// True when saves were found elsewhere and copied into the persistent data folder.
    /// </summary>
    public static bool Fix()
    {
        if (Application.platform != RuntimePlatform.Android)
        {
            return false;
        }

        string target = Application.persistentDataPath;
        string[] candidates = new string[]
        {
            "/data/data/" + Application.identifier + "/files",
            "/storage/emulated/0/Android/data/" + Application.identifier + "/files",
            "/sdcard/Android/data/" + Application.identifier + "/files",
        };

        for (int i = 0; i < candidates.Length; i++)
        {
            string source = candidates[i];
            if (string.Equals(Path.GetFullPath(source), Path.GetFullPath(target)) || !File.Exists(Path.Combine(source, LOG_FILE)))
            {
                continue;
            }
            try
            {
                Directory.CreateDirectory(target);
                foreach (string file in Directory.GetFiles(source, "*.exe"))
                {
                    string name = Path.GetFileName(file);
                    if (name.StartsWith("Save_") || name == "Cache.exe")
                    {
                        File.Copy(file, Path.Combine(target, name), true);
                    }
                }
                FC.Debug.Log("AndroidSaveLocationFix: copied saves from " + source + " to " + target);
                return true;
            }
            catch (IOException e)
            {
                FC.Debug.LogWarning("AndroidSaveLocationFix: copying from " + source + " failed: " + e.Message);
            }
            catch (System.UnauthorizedAccessException e)
            {
                FC.Debug.LogWarning("AndroidSaveLocationFix: no access to " + source + ": " + e.Message);
            }
        }
        return false;
    }
}

using System.Collections.Generic;
using System.IO;
using System.Linq;

/// <summary>
/// The game's key/value settings, kept as key=value lines in a file in the write path.
/// </summary>
public class ConfigManager
{
    private static ConfigManager inst = null;
    private Dictionary<string, string> values = new Dictionary<string, string>();
    private string path;

    public static ConfigManager Instance
    {
        get
        {
            return GetInstance();
        }
    }

    public static ConfigManager GetInstance()
    {
        if (inst == null)
        {
            inst = new ConfigManager();
            inst.init();
        }
        return inst;
    }

    public void init()
    {
        path = Codes.FileUtil.GetWritePath("config.txt");
        values.Clear();
        if (File.Exists(path))
        {
            foreach (string line in File.ReadAllLines(path))
            {
                int eq = line.IndexOf('=');
                values[line.Substring(0, eq)] = line.Substring(eq + 1);
            }
        }
    }

    public string GetEx(string key)
    {
        string value;
        values.TryGetValue(key, out value);
        return value;
    }

    public void SetEx(string key, string value)
    {
        values[key] = value;
    }

    public void Save()
    {
        File.WriteAllLines(path, values.Select(kv => kv.Key + "=" + kv.Value));
    }

    /// <summary>
    /// Saves and lets go, so the next use loads the file afresh.
    /// </summary>
    public void OnDestroy()
    {
        Save();
        inst = null;
    }
}

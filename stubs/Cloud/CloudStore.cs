// Stands in for the platform's cloud key-value store: values set by key are held, Synchronize writes them to the cloud folder (a file a key), Get reads a key's file back.
using System;
using System.Collections.Generic;
using System.IO;

public static class CloudStore
{
    public static string Folder;

    private static Dictionary<string, byte[]> held = new Dictionary<string, byte[]>();

    public static void Set(string key, byte[] value)
    {
        held[key] = value;
    }

    public static byte[] Get(string key)
    {
        string path = Path.Combine(Folder, key);
        return File.Exists(path) ? File.ReadAllBytes(path) : null;
    }

    public static bool Synchronize()
    {
        try
        {
            Directory.CreateDirectory(Folder);
            foreach (KeyValuePair<string, byte[]> pair in held)
            {
                File.WriteAllBytes(Path.Combine(Folder, pair.Key), pair.Value);
            }
            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }
}

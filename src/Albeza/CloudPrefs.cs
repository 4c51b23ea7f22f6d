/*
 * SetBytes, GetBytes and Synchronize go to the cloud key-value store (CloudStore): SetBytes holds the
 * value by key, Synchronize writes the held values to the cloud and returns whether it worked, and
 * GetBytes returns what the cloud holds for the key, or null. The other setters ignore their arguments
 * and Clear does nothing; the other getters take no key and return an empty string or zero.
 */
namespace Albeza
{
    /// <summary>
    /// PlayerPrefs sync icloud
    /// </summary>
	public static class CloudPrefs
	{
	    public static void SetString(string key, string value)
	    {
	    }

	    public static string GetString()
	    {
	        return string.Empty;
	    }

	    public static void SetLong(string key, long value)
	    {
	    }

	    public static long GetLong()
	    {
	        return 0;
	    }

	    public static void SetFloat(string key, float value)
	    {
	    }

	    public static float GetFloat()
	    {
	        return 0;
	    }

	    public static void SetBytes(string key, byte[] value)
	    {
	        CloudStore.Set(key, value);
	    }

	    public static byte[] GetBytes(string key)
	    {
	        return CloudStore.Get(key);
	    }

	    public static bool Synchronize()
	    {
	        return CloudStore.Synchronize();
	    }

	    public static void Clear()
	    {
	    }
	}
}

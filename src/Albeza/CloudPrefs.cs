/*
 * Every setter ignores its arguments and Clear does nothing. The getters return an empty string,
 * zero or null, and Synchronize returns false, so callers always get these defaults. Apart from
 * GetBytes, the getters take no key.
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
	    }

	    public static byte[] GetBytes(string key)
	    {
	        return null;
	    }

	    public static bool Synchronize()
	    {
	        return false;
	    }

	    public static void Clear()
	    {
	    }
	}
}

// Stand-in for the PlayerPrefs array helper: int arrays stored as comma-separated strings.
using System.Globalization;
using System.Linq;
using UnityEngine;

public static class PlayerPrefsX {
    public static bool SetIntArray(string key, int[] intArray) {
        PlayerPrefs.SetString(key, string.Join(",", intArray.Select(i => i.ToString(CultureInfo.InvariantCulture))));
        return true;
    }

    public static int[] GetIntArray(string key) {
        var s = PlayerPrefs.GetString(key);
        return s == "" ? new int[0] : s.Split(',').Select(x => int.Parse(x, CultureInfo.InvariantCulture)).ToArray();
    }
}

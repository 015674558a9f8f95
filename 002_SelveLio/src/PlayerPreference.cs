/*
 * Static accessors for two values kept in Unity PlayerPrefs under fixed keys: the last JSON path
 * and an auto-load flag stored as an int.
 */
using System.Text;
using UMod;
using UnityEngine;
using UnityEngine.Events;

public static class PlayerPreference
{
    private static string JsonPath = "DorvaRo.Manager.JsonPath";
    private static string AutoLoadJson = "DorvaRo.Manager.AutoLoad";
    public static string PreviousJsonPath
    {
        get
        {
            // PlayerPrefs returns an empty string here, and 0 for AutoLoad, when nothing has been
            // saved yet.
            return PlayerPrefs.GetString(JsonPath);
        }
        set
        {
            PlayerPrefs.SetString(JsonPath, value);
        }
    }
    public static int AutoLoad
    {
        get
        {
            return PlayerPrefs.GetInt(AutoLoadJson);
        }
        set
        {
            PlayerPrefs.SetInt(AutoLoadJson, value);
        }
    }

}

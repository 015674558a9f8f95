/*
 * Finds every VersionDisplay in the scene and hides them at start. Toggle then shows or hides all
 * of them together.
 */
using LorbeRel;
using System.Collections;
using System.Linq;
using UMod;
using UnityEngine;

public class VersioningDisplayController : MonoBehaviour
{
    public static VersioningDisplayController Instance;

    System.Collections.Generic.List<VersionDisplay> VersionDisplays;

    public bool IsDisplay;

    void Awake()
    {
        Instance = this;
    }

    // Start is called before the first frame update
    IEnumerator Start()
    {
        int count = 0;

        VersionDisplays = FindObjectsOfType<VersionDisplay>().ToList();


        // Retries once per frame, at most ten more times, in case the displays are created after
        // this Start runs.
        while ((VersionDisplays == null || VersionDisplays.Count == 0) && count++ < 10)
        {
            yield return null;

            VersionDisplays = FindObjectsOfType<VersionDisplay>().ToList();
        }

        foreach (var item in VersionDisplays)
        {
            item.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Relies on Start having already filled VersionDisplays.
    /// </summary>
    public void Toggle()
    {
        IsDisplay = !IsDisplay;

        foreach (var item in VersionDisplays)
        {
            item.gameObject.SetActive(IsDisplay);
        }
    }
}

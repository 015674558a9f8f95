// Stand-in for Loom, the community Unity threading helper: RunAsync runs an action on a background
// thread (the only member the code calls).
using System;
using System.Threading;
using UnityEngine;

public class Loom : MonoBehaviour
{
    public static Thread RunAsync(Action a)
    {
        var thread = new Thread(() =>
        {
            try
            {
                a();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }) { IsBackground = true };
        thread.Start();
        return thread;
    }
}

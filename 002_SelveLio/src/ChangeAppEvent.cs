/*
 * Serializable parameterless UnityEvent, raised by WayFindingManager when the web page sends a
 * ChangeApp event.
 */
using System;
using UMod;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

[Serializable]
public class ChangeAppEvent : UnityEvent
{
}

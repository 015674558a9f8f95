/*
 * Serializable UnityEvent carrying an int, used to broadcast the wayfinding route count.
 */
using System;
using UMod;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

[Serializable]
public class ValueChangeEvent : UnityEvent<int>
{
}

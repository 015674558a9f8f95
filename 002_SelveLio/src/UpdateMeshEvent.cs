/*
 * Serializable UnityEvent that passes a Mesh and a Rect to its listeners.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

[Serializable]
public class UpdateMeshEvent : UnityEvent<Mesh, Rect>
{

}

/*
 * Holds three serializable blend-shape indices that default to -1, and a serializable UnityEvent
 * that passes an AvatarScaler.
 */
using UnityEngine;
using UnityEngine.Events;
using System;
using KinectLibs;

[Serializable]
public class BlendShapeIndexList
{
    public int fat = -1;
    public int slim = -1;
    public int female = -1;
}

[Serializable]
public class AvatarScalerEvent : UnityEvent<AvatarScaler> { }

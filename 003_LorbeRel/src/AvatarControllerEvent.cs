/*
 * Serializable UnityEvent type whose listeners receive an AvatarController argument.
 */
using UnityEngine;
using UnityEngine.Events;
using KinectLibs;

[System.Serializable]
public class AvatarControllerEvent : UnityEvent<AvatarController>
{
    
}

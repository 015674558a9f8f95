// Stands in for the VR keyboard asset's VRKeyboardData: the MonoBehaviour that the keyboard's scripts
// (VRKeyboardButton through VRKeyboardBase) derive from. The project's keys use none of its members.
using UnityEngine;

namespace VRKeyboard
{
    public class VRKeyboardData : MonoBehaviour
    {
    }
}

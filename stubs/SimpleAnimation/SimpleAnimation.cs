// Stands in for Unity's SimpleAnimation component (the Animator-based player from Unity's
// SimpleAnimation package). The project only names the type (AnimationEntry.Animation).
using UnityEngine;

public class SimpleAnimation : MonoBehaviour
{
}

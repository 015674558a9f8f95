// Stand-in for the Kinect v2 wrapper's AvatarScaler (the component that scales an avatar to the user's
// body). The code names only the type (AvatarScalerEvent); none of its members are called.
using UnityEngine;

namespace KinectLibs
{
    public class AvatarScaler : MonoBehaviour
    {
    }
}

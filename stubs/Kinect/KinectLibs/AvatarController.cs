// Stand-in for the Kinect v2 wrapper's AvatarController: the component on an avatar that follows one
// user. It registers with KinectManager, which sets playerId to the id of the user at playerIndex
// every body frame (0 while there is no such user). Posing the avatar's bones is not called by the code.
using UnityEngine;

namespace KinectLibs
{
    public class AvatarController : MonoBehaviour
    {
        public int playerIndex = 0;

        [System.NonSerialized]
        public long playerId = 0;

        void Start()
        {
            if (KinectManager.Instance) KinectManager.Instance.AddAvatarControllers(this);
        }

        void OnDestroy()
        {
            if (KinectManager.Instance) KinectManager.Instance.RemoveAvatarControllers(this);
        }
    }
}

// Stand-in for UnityEngine.Networking.NetworkBehaviour (the legacy UNet high-level API): the base of
// a script whose state is shared over the network. Only the type is named by the code.
namespace UnityEngine.Networking
{
    public partial class NetworkBehaviour : MonoBehaviour
    {
    }
}

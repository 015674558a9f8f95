// Stand-ins for the UNet high-level API types the code names (UnityEngine.Networking.NetworkManager and
// NetworkBehaviour, from the legacy multiplayer HLAPI). The code only holds them as property types; no
// networking session exists here.
namespace UnityEngine.Networking
{
    public partial class NetworkBehaviour : MonoBehaviour
    {
    }

    public partial class NetworkManager : MonoBehaviour
    {
    }
}

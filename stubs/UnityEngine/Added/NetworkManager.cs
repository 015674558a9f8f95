// Stand-in for UnityEngine.Networking.NetworkManager (the legacy UNet high-level API): the component
// that runs a LAN host or client. Only the type is named by the code.
namespace UnityEngine.Networking
{
    public partial class NetworkManager : MonoBehaviour
    {
    }
}

using System;

namespace LorbeRel
{
    /// <summary>
    /// The data an INetworkBehavior keeps per id and sends between server and clients.
    /// </summary>
    [Serializable]
    public class NetworkData
    {
    }
}

using UnityEngine;

namespace LorbeRel
{
    /// <summary>
    /// The interface for the device management services, which should maintain the device id.
    /// </summary>
    public interface IDeviceManager
    {
        /// <summary>
        /// Device Id to uniquely identify a device on a network or globally
        /// </summary>
        string Id { get;  }
    }
}

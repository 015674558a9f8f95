using UnityEngine;

namespace LorbeRel
{
    /// <summary>
    /// Interface for Distance Manager, which should handle the body's Z distance sensing.
    /// </summary>
    public interface IDistanceManager
    {
        /// <summary>
        /// Gets or sets the minimum distance of the body from the Kinect sensor, i.e. too near distance.
        /// </summary>
        float MinDistance { get; set; }

        /// <summary>
        /// Gets or sets the maximum distance distance of the body from the Kinect sensor, i.e. too far distance.
        /// </summary>
        float MaxDistance { get; set; }

        /// <summary>
        /// Determines whether the player is closer than the minimum allowed Z distance.
        /// </summary>
        /// <returns><c>true</c> if player is too near; otherwise, <c>false</c>.</returns>
        bool IsTooNear();

        /// <summary>
        /// Determines whether the player is farther than the mmaximum allowed Z distance.
        /// </summary>
        /// <returns><c>true</c> if player is too far; otherwise, <c>false</c>.</returns>
        bool IsTooFar();
        
    }

}

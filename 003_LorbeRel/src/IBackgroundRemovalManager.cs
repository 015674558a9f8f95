using UnityEngine;

namespace LorbeRel
{
    /// <summary>
    /// The interface for the greenscreen/background removal manager, which should maintain the AI-based background removal functionality.
    /// </summary>
	public interface IBackgroundRemovalManager
    {
        /// <summary>
        /// Gets or sets a value indicating whether the background removal is enabled (true) or not (false). 
        /// </summary>
        bool EnabledRemover { get; set; }

        /// <summary>
        /// Gets or sets the index of the player whose body data is to be used.
        /// If set to 0, the body associated with the first available player will be used.  
        /// If set to >= 6, the player texture will be considered unified.
        /// </summary>
        int PlayerIndex { get; set; }

        /// <summary>
        /// Gets or sets the foreground camera.
        /// </summary>
        Camera ForegroundCamera { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether to use the camera color frame as image source (true), or the Kinect subtracted colors (false).
        /// </summary>
        bool ColorCameraResolution { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether only to compute the alpha-texture (true) or both, alpha and color-value textures (false).
        /// </summary>
        bool ComputeBodyTexOnly { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether to invert the alpha of the computed alpha mask (true) or not (false).
        /// </summary>
        bool InvertAlphaColorMask { get; set; }

        /// <summary>
        /// Gets or sets the number of erosion iterations.
        /// </summary>
        int ErodeIterations { get; set; }

        /// <summary>
        /// Gets or sets the number of dilation iterations.
        /// </summary>
        int DilateIterations { get; set; }

        /// <summary>
        /// Determines whether the background removal is initialized.
        /// </summary>
        /// <returns><c>true</c> if background removal is initialized; otherwise, <c>false</c>.</returns>
        bool IsBackgroundRemovalInitialized();

        /// <summary>
        /// Gets the foreground mask texture.
        /// </summary>
        /// <returns>The foreground mask texture.</returns>
        Texture GetForegroundTex();

        /// <summary>
        /// Gets the binary alpha mask texture.
        /// </summary>
        /// <returns>The binary alpha mask texture.</returns>
        Texture GetAlphaBodyTex();

    } 
		
}

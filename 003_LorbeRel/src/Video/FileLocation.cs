using UnityEngine;

namespace LorbeRel.Video
{
    /// <summary>
    /// Members have no explicit values, so they number 0 to 4 in order and AbsolutePathOrURL is the
    /// default. Reordering or inserting members changes any stored number.
    /// </summary>
    public enum FileLocation
    {
        /// <summary>
        /// Represents an absolute path or URL.
        /// Send only whole path and full name including an extension.
        /// </summary>
        AbsolutePathOrURL,

        /// <summary>
        /// Represents a relative path to the project folder (useful for the editor only).
        /// Send only whole path and full name including an extension.
        /// </summary>
        RelativeToProjectFolder,

        /// <summary>
        /// Represents a relative path to Application.streamingAssetsPath.
        /// Send only relative path and full name including an extension.
        /// </summary>
        RelativeToStreamingAssetsFolder,

        /// <summary>
        /// Represents a relative path to Application.dataPath.
        /// Send only relative path and full name including an extension.
        /// </summary>
        RelativeToDataFolder,

        /// <summary>
        /// Represents a relative path to Application.persistentDataPath.
        /// Send only relative path and full name including an extension.
        /// </summary>
        RelativeToPeristentDataFolder
    }
}

/*
 * Holds a media item's ID, name, type and load time as plain settable properties.
 */
using System;

namespace Assets.Scripts.Models
{
    public class LastFileLog
    {
        public int MediaID { get; set; }
        public string Name { get; set; }
        public string Type { get; set; }
        /// <summary>
        /// Kept as a string, so no date or time format is enforced here.
        /// </summary>
        public string LoadTime { get; set; }
    }
}

using System;

namespace Assets.WayFindingDB
{
    partial class WayFindingDB
    {
        /// <summary>
        /// One way-finding event of the map page (InsertIntoSQLite:type|name), a row of the table
        /// wayFindingUsage; isSync is set once the row reached the portal.
        /// </summary>
        public class wayFindingUsage
        {
            public string type { get; set; }
            public string name { get; set; }
            public string scheduleId { get; set; }
            public string playlistId { get; set; }
            public string mediaId { get; set; }
            public string deviceId { get; set; }
            public string status { get; set; }
            public DateTime createdDateTime { get; set; }
            public bool isSync { get; set; }
        }
    }
}

using UnityEngine;

namespace LorbeRel
{
    /// <summary>
    /// Interface for the SQLite Database Manager, which should maintain the local sqlite database functionality.
    /// </summary>
    public interface IDatabaseManager
    {
        /// <summary>
        /// This is the only write exposed. The log's ids are already filled when it is constructed,
        /// before it reaches this call.
        /// </summary>
        void CreateGeneralUsageLog(Database.GeneralUsageLog usageLog);
    }

}

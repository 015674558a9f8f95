/*
 * Declares a record's creation time, its sync flag and its last sync time.
 */
using System;

namespace LorbeRel.Database
{
    public interface ISyncData
    {
        DateTime CreatedDateTime { get; set; }
        bool IsSync { get; set; }
        DateTime LastSyncDateTime { get; set; }
    }
}

// Stands in for SQLite4Unity3d's SQLiteOpenFlags: the flags the code opens with, valued as sqlite's
// own (and sqlite-net's), to which they are handed on.
using System;

namespace SQLite4Unity3d
{
    [Flags]
    public enum SQLiteOpenFlags
    {
        ReadWrite = 2,
        Create = 4
    }
}

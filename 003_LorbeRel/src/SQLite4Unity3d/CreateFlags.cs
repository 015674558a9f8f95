using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq.Expressions;
using SQLite4Unity3d;

namespace SQLite4Unity3d
{
    /// <summary>
    /// AllImplicit is ImplicitPK | ImplicitIndex = 3; AutoIncPK also combines, e.g. 1 | 4 = 5.
    /// </summary>
    [Flags]
    public enum CreateFlags
    {
        None = 0,
        ImplicitPK = 1,    // create a primary key for field called 'Id' (Orm.ImplicitPkName)
        ImplicitIndex = 2, // create an index for fields ending in 'Id' (Orm.ImplicitIndexSuffix)
        AllImplicit = 3,   // do both above

        AutoIncPK = 4      // force PK field to be auto inc
    }
}

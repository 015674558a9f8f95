// Stands in for SQLite4Unity3d's mapping attributes. Each derives from sqlite-net's; sqlite-net
// reads [Ignore] and [Unique] through inheritance, and SQLiteConnection.GetMapping maps [Table],
// [PrimaryKey] and [AutoIncrement] for it. [MaxLength] only sizes a declared column type, which
// sqlite does not enforce.
namespace SQLite4Unity3d
{
    public class TableAttribute : SQLite.TableAttribute
    {
        public TableAttribute(string name) : base(name)
        {
        }
    }

    public class PrimaryKeyAttribute : SQLite.PrimaryKeyAttribute
    {
    }

    public class AutoIncrementAttribute : SQLite.AutoIncrementAttribute
    {
    }

    public class MaxLengthAttribute : SQLite.MaxLengthAttribute
    {
        public MaxLengthAttribute(int length) : base(length)
        {
        }
    }

    public class IgnoreAttribute : SQLite.IgnoreAttribute
    {
    }

    public class UniqueAttribute : SQLite.UniqueAttribute
    {
    }
}

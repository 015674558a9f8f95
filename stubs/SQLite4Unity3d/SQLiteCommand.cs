// Stands in for SQLite4Unity3d's SQLiteCommand: sqlite-net's command under the plug-in's name; the
// row type of a query is mapped with the plug-in's attributes first.
using System.Collections.Generic;

namespace SQLite4Unity3d
{
    public class SQLiteCommand : SQLite.SQLiteCommand
    {
        readonly SQLiteConnection connection;

        public SQLiteCommand(SQLiteConnection connection) : base(connection)
        {
            this.connection = connection;
        }

        public new List<T> ExecuteQuery<T>()
        {
            return base.ExecuteQuery<T>(connection.Map(typeof(T)));
        }
    }
}

// Stands in for SQLite4Unity3d, the Unity plug-in that carries sqlite-net under the namespace
// SQLite4Unity3d. Hands on to the sqlite-net-pcl package (namespace SQLite); only what sqlite-net
// lacks is written here: the plug-in's names, FindAll with a predicate, FindAll of dictionary rows
// from a named table, and the plug-in's attributes (see Attributes.cs). The native sqlite is
// Debian's libsqlite3.so.0 (SQLitePCLRaw.provider.e_sqlite3.dll.config maps e_sqlite3 to it).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

namespace SQLite4Unity3d
{
    public class SQLiteConnection : SQLite.SQLiteConnection
    {
        // The plug-in stores a DateTime that is not kept as ticks as text in this form.
        const string DateTimeTextFormat = "yyyy-MM-dd HH:mm:ss";

        public SQLiteConnection(string databasePath, SQLiteOpenFlags openFlags, bool storeDateTimeAsTicks = true)
            : base(new SQLite.SQLiteConnectionString(databasePath, (SQLite.SQLiteOpenFlags)openFlags, storeDateTimeAsTicks,
                dateTimeStringFormat: DateTimeTextFormat))
        {
        }

        /// <summary>All rows of T that match the predicate (an empty list when none does).</summary>
        public List<T> FindAll<T>(Expression<Func<T, bool>> predicate) where T : new()
        {
            Map(typeof(T));
            return Table<T>().Where(predicate).ToList();
        }

        /// <summary>Every row of the named table as a dictionary of column name to value.</summary>
        public List<T> FindAll<T>(string tableName) where T : IDictionary<string, object>, new()
        {
            var rows = new List<T>();
            var stmt = SQLite.SQLite3.Prepare2(Handle, "SELECT * FROM \"" + tableName.Replace("\"", "\"\"") + "\"");
            try
            {
                SQLite.SQLite3.Result result;
                while ((result = SQLite.SQLite3.Step(stmt)) == SQLite.SQLite3.Result.Row)
                {
                    var row = new T();
                    int count = SQLite.SQLite3.ColumnCount(stmt);
                    for (int i = 0; i < count; i++)
                        row[SQLite.SQLite3.ColumnName16(stmt, i)] = ReadColumn(stmt, i);
                    rows.Add(row);
                }
                if (result != SQLite.SQLite3.Result.Done)
                    throw SQLite.SQLiteException.New(result, SQLite.SQLite3.GetErrmsg(Handle));
            }
            finally
            {
                SQLite.SQLite3.Finalize(stmt);
            }
            return rows;
        }

        static object ReadColumn(SQLitePCL.sqlite3_stmt stmt, int index)
        {
            switch (SQLite.SQLite3.ColumnType(stmt, index))
            {
                case SQLite.SQLite3.ColType.Integer: return SQLite.SQLite3.ColumnInt64(stmt, index);
                case SQLite.SQLite3.ColType.Float: return SQLite.SQLite3.ColumnDouble(stmt, index);
                case SQLite.SQLite3.ColType.Blob: return SQLite.SQLite3.ColumnByteArray(stmt, index);
                case SQLite.SQLite3.ColType.Null: return null;
                default: return SQLite.SQLite3.ColumnString(stmt, index);
            }
        }

        public new SQLiteCommand CreateCommand(string cmdText, params object[] args)
        {
            var command = new SQLiteCommand(this) { CommandText = cmdText };
            foreach (var arg in args)
                command.Bind(arg);
            return command;
        }

        // The members below hand on to sqlite-net once the plug-in's attributes of the row type are
        // mapped (see Map).
        public new SQLite.CreateTableResult CreateTable(Type type, SQLite.CreateFlags createFlags = SQLite.CreateFlags.None)
        {
            Map(type);
            return base.CreateTable(type, createFlags);
        }

        public new SQLite.CreateTableResult CreateTable<T>(SQLite.CreateFlags createFlags = SQLite.CreateFlags.None)
        {
            return CreateTable(typeof(T), createFlags);
        }

        public new T Find<T>(Expression<Func<T, bool>> predicate) where T : new()
        {
            Map(typeof(T));
            return base.Find(predicate);
        }

        public new int Insert(object obj)
        {
            Map(obj.GetType());
            return base.Insert(obj);
        }

        public new int InsertOrReplace(object obj)
        {
            Map(obj.GetType());
            return base.InsertOrReplace(obj);
        }

        public new int Update(object obj)
        {
            Map(obj.GetType());
            return base.Update(obj);
        }

        public new int Delete(object obj)
        {
            Map(obj.GetType());
            return base.Delete(obj);
        }

        public new int DeleteAll<T>()
        {
            Map(typeof(T));
            return base.DeleteAll<T>();
        }

        /// <summary>
        /// sqlite-net reads only its own attributes for the table name and the key. This maps the
        /// plug-in's [Table] and [PrimaryKey, AutoIncrement] (all on the property "Id", sqlite-net's
        /// implicit key name) into sqlite-net's mapping of the type, which sqlite-net keeps and
        /// uses from then on. [Ignore] and [Unique] derive from sqlite-net's and are read by it.
        /// </summary>
        internal SQLite.TableMapping Map(Type type)
        {
            var createFlags = SQLite.CreateFlags.None;
            var key = type.GetProperty(SQLite.Orm.ImplicitPkName);
            if (key != null && key.IsDefined(typeof(PrimaryKeyAttribute), true))
            {
                createFlags |= SQLite.CreateFlags.ImplicitPK;
                if (key.IsDefined(typeof(AutoIncrementAttribute), true))
                    createFlags |= SQLite.CreateFlags.AutoIncPK;
            }
            var mapping = GetMapping(type, createFlags);
            var table = type.GetCustomAttribute<TableAttribute>(true);
            if (table != null && mapping.TableName != table.Name)
            {
                SetMappingProperty(mapping, nameof(SQLite.TableMapping.TableName), table.Name);
                SetMappingProperty(mapping, nameof(SQLite.TableMapping.GetByPrimaryKeySql), mapping.PK != null
                    ? string.Format("select * from \"{0}\" where \"{1}\" = ?", table.Name, mapping.PK.Name)
                    : string.Format("select * from \"{0}\" limit 1", table.Name));
            }
            return mapping;
        }

        static void SetMappingProperty(SQLite.TableMapping mapping, string name, object value)
        {
            typeof(SQLite.TableMapping).GetProperty(name).GetSetMethod(true).Invoke(mapping, new[] { value });
        }
    }
}

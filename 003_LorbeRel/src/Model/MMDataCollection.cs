/*
 * Provides typed lists of dictionary-backed data rows with lookup by each row's Type value. The
 * three-parameter generic class holds the search logic, and the two shorter classes only fix its
 * type arguments. Each MMDataRow is a case-insensitive string-keyed dictionary whose accessors
 * turn missing or empty values into empty strings or defaults instead of throwing. Search methods
 * walk the list in order and compare Type with EqualsIgnoreCase. The file also declares two small
 * models: a playlist media entry whose MediaId aliases Id, and a reward.
 */
using LorbeRel.Tools;
using System;
using System.Collections.Generic;
using System.Linq;

namespace LorbeRel.Model
{
    public class MMDataCollection : MMDataCollection<MMDataRow, MMDataCollection>
    {
        public MMDataCollection() { }
        public MMDataCollection(List<MMDataRow> data) => AddRange(data);
    }
    public class MMDataCollection<DataRow> : MMDataCollection<DataRow, MMDataCollection<DataRow>> where DataRow : MMDataRow
    {
        public MMDataCollection() { }
        public MMDataCollection(List<DataRow> data) => AddRange(data);
    }
    /// <summary>
    /// Collection is the concrete subclass itself, which lets FindDatas construct and return that
    /// same type through the new() constraint.
    /// </summary>
    public class MMDataCollection<DataRow, Collection> : List<DataRow>
        where DataRow : MMDataRow
        where Collection : MMDataCollection<DataRow, Collection>, new()
    {
        public MMDataCollection() { }
        public MMDataCollection(List<DataRow> data) => AddRange(data);

        public bool HasData(string type) => this.Any(dic => dic.Type.EqualsIgnoreCase(type));
        public bool HasData(string type, out DataRow result)
        {
            result = FindData(type);
            return result != null;
        }

        /// <summary>
        /// The result is always a new collection, and it is empty when no row matches.
        /// </summary>
        public Collection FindDatas(string type)
        {
            var group = new Collection();
            group.AddRange(this.Where(dic => dic.Type.EqualsIgnoreCase(type)).ToList());
            return group;
        }

        /// <summary>
        /// Lets the caller pick a different collection type for the result while keeping the same
        /// row type.
        /// </summary>
        public CollectionData FindDatas<CollectionData>(string type)
            where CollectionData : MMDataCollection<DataRow>, new()
        {
            var group = new CollectionData();
            group.AddRange(this.Where(dic => dic.Type.EqualsIgnoreCase(type)).ToList());
            return group;
        }

        public DataRow FindData(string type)
        {
            // Returns the first match in list order, or null when no row matches.
            return this.FirstOrDefault(dic => dic.Type.EqualsIgnoreCase(type));
        }

        /// <summary>
        /// The callback runs with the row when it is found. When no row is found, the callback runs
        /// with null only if ignoreNull is false.
        /// </summary>
        public void FindData(string type, UnityEngine.Events.UnityAction<DataRow> result, bool ignoreNull = true)
        {
            if (HasData(type, out var info))
            {
                result(info);
            }
            else
            {
                if (!ignoreNull) result(default);
            }
        }
    }

    /// <summary>
    /// Keys use OrdinalIgnoreCase, so "type" and "Type" address the same entry.
    /// </summary>
    public class MMDataRow : Dictionary<string, object>
    {
        public MMDataRow() : this(StringComparer.OrdinalIgnoreCase) { }
        private MMDataRow(IEqualityComparer<string> comparer) : base(comparer) { }

        public string Id => GetString(nameof(Id));
        public string Type => GetString(nameof(Type));
        public bool Enabled
        {
            get
            {
                var enabled = GetString(nameof(Enabled));
                // Only "1" or "true" in any letter case count as enabled. A missing key reads as
                // "" and gives false.
                return enabled == "1" || enabled.EqualsIgnoreCase("true");
            }
        }

        /// <summary>
        /// True only when the key exists and the string form of its value is non-empty.
        /// </summary>
        public bool HasData(string key) => ContainsKey(key) && !this[key].ToString().IsNullOrEmpty();

        public T GetData<T>(string key)
        {
            if (!ContainsKey(key)) return default;
            var data = this[key];
            // Converts with Convert.ChangeType, so a stored "5" read as int gives 5. A value that
            // cannot be converted makes ChangeType throw.
            return data is null ? default : (T)Convert.ChangeType(data, typeof(T));
        }
        /// <summary>
        /// For example, GetData&lt;int&gt;(2) reads the key "Text2".
        /// </summary>
        public T GetData<T>(int textIndex) => GetData<T>("Text" + textIndex);

        public void SetData(string key, object data)
        {
            if (ContainsKey(key))
            {
                this[key] = data;
            }
            else
            {
                Add(key, data);
            }
        }

        public string GetString(string key) => GetData<string>(key) ?? "";
        /// <summary>
        /// Returns the value of the first key that has non-empty data. For example,
        /// GetString("Title", "Text1") falls back to Text1 when Title is missing or empty.
        /// </summary>
        public string GetString(params string[] keys)
        {
            foreach (var key in keys)
            {
                if (HasData(key)) return GetData<string>(key) ?? "";
            }
            return "";
        }

        public List<string> GetAllText() => GetAllDataByColumnContain("Text");
        public List<string> GetAllMedia() => GetAllDataByColumnContain("Media");
        /// <summary>
        /// The key test is a case-sensitive substring match, so "Text" matches both "Text1" and
        /// "SubText". Results follow the dictionary's enumeration order.
        /// </summary>
        public List<string> GetAllDataByColumnContain(string ColumnName) => this.Where(d => d.Key.Contains(ColumnName) && d.Value != null && !d.Value.ToString().IsNullOrEmpty()).Select(d => d.Value.ToString()).ToList();
        public string GetText(int index) => GetString("Text" + index);
        public string GetMedia(int index) => GetString("Media" + index);

        /// <summary>
        /// Lets callers write if (row) as a null test.
        /// </summary>
        public static implicit operator bool(MMDataRow info) => info is not null;
    }

    public class MMPlaylistMedia : MMModel
    {
        public bool IsFlip { get; set; } = true;
        public bool ShowInMenu { get; set; } = true;

        public MMPlaylistMedia() { }
        public MMPlaylistMedia(string id)
        {
            Id = id;
        }

        public string MediaId { get => Id; set => Id = value; }
        public bool IsMainMedia { get; set; }
    }

    public class MMReward : MMModel
    {
        public float Value { get; set; } = 0;
        /// <summary>
        /// -1 is the starting value of Index until one is assigned.
        /// </summary>
        public int Index { get; set; } = -1;
        public string Name { get; set; } = "";
    }
}

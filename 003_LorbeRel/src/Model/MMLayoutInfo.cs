/*
 * Two dictionary-backed models whose keys compare case-insensitively. MMLayoutInfo holds layout
 * page entries and reads them through typed accessors built from a prefix plus an index. It loads
 * images through a process-wide texture cache keyed by path. MMProduct does the same for product
 * entries, mapping named properties onto numbered keys. Values are stored as given and converted
 * on every read with Convert.ChangeType, and an OnDeserialized hook in each class copies entries
 * whose keys match property names into those properties by reflection.
 */
using LorbeRel;
using SQLite4Unity3d;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using UnityEngine;

namespace LorbeRel.Model
{

    /// <summary>
    /// Case-insensitive key map; typed properties below read named entries with Get helpers.
    /// </summary>
    [Table("LayoutInfo")]
    public class MMLayoutInfo : Dictionary<string, object>
    {
        /// <summary>
        /// Passing StringComparer.OrdinalIgnoreCase to the base makes "text1" and "Text1" the same
        /// key for every lookup, set and HasData check.
        /// </summary>
        public MMLayoutInfo() : this(StringComparer.OrdinalIgnoreCase)
        {
        }
        MMLayoutInfo(IEqualityComparer<string> comparer) : base(comparer)
        {
        }


        /// <summary>
        /// Holds a loaded texture with usage times; it starts as a copy of the alpha texture until
        /// SetTexture replaces it.
        /// </summary>
        public class CachedTexture
        {

            public CachedTexture() : this(new Vector2(4, 4))
            {
            }
            /// <summary>
            /// The size argument is not used; the texture comes from ResourcesTool either way.
            /// </summary>
            public CachedTexture(Vector2 size)
            {
                _texture = ResourcesTool.NewWhiteTexture;
                Graphics.CopyTexture(ResourcesTool.AlphaTexture, _texture);
                // CreatedTime is stamped here; LastUsedTime stays at its default until the first
                // Texture read.
                CreatedTime = System.DateTime.Now;
            }
            Texture2D _texture;
            public System.DateTime CreatedTime;
            public System.DateTime LastUsedTime;
            public Texture2D Texture
            {
                get
                {
                    // Each read refreshes LastUsedTime.
                    LastUsedTime = System.DateTime.Now;
                    return _texture;
                }
            }
            /// <summary>
            /// Replaces the reference only: it neither updates LastUsedTime nor destroys the
            /// texture it replaces.
            /// </summary>
            public void SetTexture(Texture2D texture)
            {
                _texture = texture;
            }
        }
        /// <summary>
        /// Static, so cached textures are shared by every layout and kept for the life of the
        /// process.
        /// </summary>
        static Dictionary<string, CachedTexture> CachedImages = new Dictionary<string, CachedTexture>();

        public string Id
        {
            get
            {
                // Keys are checked in order and the first with a non-empty value wins, so PageId
                // takes priority over Id.
                return GetString("PageId", "Id");
            }
        }
        public string Type
        {
            get
            {
                return GetString("Type");
            }
        }
        /// <summary>
        /// Falls back to the Template entry when DisplayName is absent or empty.
        /// </summary>
        public string DisplayName
        {
            get
            {
                return GetString("DisplayName", "Template");
            }
        }
        public string Template
        {
            get
            {
                // GetString already returns "" when the key is absent, so the null fallback never
                // applies.
                return GetString("Template") ?? "";
            }
        }
        public string KeyName
        {
            get
            {
                return GetString("KeyName") ?? "";
            }
        }
        /// <summary>
        /// Read with GetData directly, so a key holding null gives "" through the fallback.
        /// </summary>
        public string IconPath
        {
            get
            {
                return GetData<string>("IconPath") ?? "";
            }
        }
        /// <summary>
        /// Base folder that relative image, media and video names are joined to. It is a plain
        /// auto-property, not a dictionary entry.
        /// </summary>
        public string LayoutAssetPath { get; set; }


        /// <summary>
        /// True only when the key Text{index} exists and its value's string form is non-empty; for
        /// example, HasText(2) checks "Text2".
        /// </summary>
        public bool HasText(int index)
        {
            return HasData($"Text{index}");
        }
        public string GetText(int index)
        {
            return GetString("Text" + index);
        }
        /// <summary>
        /// Adds or overwrites Text{index}; storing null makes HasText false and GetText return "".
        /// </summary>
        public void SetText(int index, string value)
        {
            string key = "Text" + index;
            SetData(key, value);
        }

        /// <summary>
        /// Variance, Category, Tag, Column, Link, Image, Media and Video entries follow the same
        /// pattern as Text: the key is the prefix plus the index, Has checks for a non-empty value,
        /// and Get returns "" when the key is absent.
        /// </summary>
        public bool HasVariance(int index)
        {
            return HasData($"Variance{index}");
        }
        public string GetVariance(int index)
        {
            return GetString("Variance" + index);
        }
        public void SetVariance(int index, string value)
        {
            string key = "Variance" + index;
            SetData(key, value);
        }

        public bool HasCategory(int index)
        {
            return HasData($"Category{index}");
        }
        public string GetCategory(int index)
        {
            return GetString("Category" + index);
        }
        public void SetCategory(int index, string value)
        {
            string key = "Category" + index;
            SetData(key, value);
        }

        public bool HasTag(int index)
        {
            return HasData($"Tag{index}");
        }
        public string GetTag(int index)
        {
            return GetString("Tag" + index);
        }
        public void SetTag(int index, string value)
        {
            string key = "Tag" + index;
            SetData(key, value);
        }

        public bool HasColumn(int index)
        {
            return HasData($"Column{index}");
        }
        public string GetColumn(int index)
        {
            return GetString("Column" + index);
        }
        public void SetColumn(int index, string value)
        {
            string key = "Column" + index;
            SetData(key, value);
        }

        /// <summary>
        /// Integer entries use the prefix Int, so index 4 reads "Int4".
        /// </summary>
        public bool HasInteger(int index)
        {
            return HasData($"Int{index}");
        }
        public int GetInteger(int index)
        {
            return GetInteger("Int" + index);
        }
        /// <summary>
        /// A missing key gives 0, and a stored string such as "42" converts to 42. A non-numeric
        /// string makes Convert.ChangeType throw FormatException, and a stored null throws
        /// InvalidCastException.
        /// </summary>
        public int GetInteger(string key)
        {
            return GetData<int>(key);
        }
        public void SetInteger(int index, int value)
        {
            string key = "Int" + index;
            SetData(key, value);
        }

        /// <summary>
        /// Returns the shared alpha texture when no image name is stored, never null.
        /// </summary>
        public Texture2D GetImageTexture(int index)
        {
            // Only a non-empty image name reaches LoadTexture, and the joined path, not the bare
            // name, becomes the cache key.
            if (!GetImage(index).IsNullOrEmpty())
            {
                return LoadTexture(GetImageWithPath(index));
            }
            return ResourcesTool.AlphaTexture;
        }
        /// <summary>
        /// A relative name is joined to LayoutAssetPath; an empty name gives "" and no join is
        /// done.
        /// </summary>
        public string GetImageWithPath(int index)
        {
            string imagePath = GetImage(index);
            if (!imagePath.IsNullOrEmpty())
            {
                // The path is rebuilt from the current LayoutAssetPath on every call, so changing
                // that property changes which file, and which cache entry, later loads use.
                return QuickMethods. CombinePath(LayoutAssetPath, imagePath);
            }
            return "";
        }
        public bool HasImage(int index)
        {
            return HasData($"Image{index}");
        }
        public string GetImage(int index)
        {
            return GetString("Image" + index);
        }
        public void SetImage(int index, string value)
        {
            string key = "Image" + index;
            SetData(key, value);
        }

        /// <summary>
        /// Same as GetImageTexture, but for Media{index}, with the same AlphaTexture fallback.
        /// </summary>
        public Texture2D GetMediaTexture(int index)
        {
            if (!GetMedia(index).IsNullOrEmpty())
            {
                return LoadTexture(GetMediaWithPath(index));
            }
            return ResourcesTool.AlphaTexture;
        }
        public string GetMediaWithPath(int index)
        {
            string imagePath = GetMedia(index);
            if (!imagePath.IsNullOrEmpty())
            {
                return QuickMethods.CombinePath(LayoutAssetPath, imagePath);
            }
            return "";
        }
        public bool HasMedia(int index)
        {
            return HasData($"Media{index}");
        }
        public string GetMedia(int index)
        {
            return GetString("Media" + index);
        }
        public void SetMedia(int index, string value)
        {
            string key = "Media" + index;
            SetData(key, value);
        }

        /// <summary>
        /// Videos get a path only; no texture is loaded for them.
        /// </summary>
        public string GetVideoWithPath(int index)
        {
            string videoPath = GetVideo(index);
            if (!videoPath.IsNullOrEmpty())
            {
                return QuickMethods.CombinePath(LayoutAssetPath, videoPath);
            }
            return "";
        }
        public bool HasVideo(int index)
        {
            return HasData($"Video{index}");
        }
        public string GetVideo(int index)
        {
            return GetString("Video" + index);
        }
        public void SetVideo(int index, string value)
        {
            string key = "Video" + index;
            SetData(key, value);
        }


        public bool HasLink(int index)
        {
            return HasData($"Link{index}");
        }
        public string GetLink(int index)
        {
            return GetString("Link" + index);
        }
        public void SetLink(int index, string value)
        {
            string key = "Link" + index;
            SetData(key, value);
        }

        public bool HasStringList(int index)
        {
            return HasData($"StringList{index}");
        }
        public List<string> GetStringList(int index)
        {
            return GetStringList("StringList" + index);
        }
        /// <summary>
        /// A stored List&lt;string&gt; comes back unchanged, because Convert.ChangeType passes
        /// through a value that is already the target type. A missing key gives a new empty list
        /// each time, so adding to it stores nothing.
        /// </summary>
        public List<string> GetStringList(string key)
        {
            return GetData<List<string>>(key) ?? new List<string>();
        }
        public void SetStringList(int index, List<string> value)
        {
            string key = "StringList" + index;
            SetData(key, value);
        }

        public bool HasIntegerList(int index)
        {
            return HasData($"IntegerList{index}");
        }
        public List<int> GetIntegerList(int index)
        {
            return GetIntegerList("IntegerList" + index);
        }
        public List<int> GetIntegerList(string key)
        {
            // As with GetStringList, a missing key gives a fresh List<int> detached from the
            // dictionary.
            return GetData<List<int>>(key) ?? new List<int>();
        }
        public void SetIntegerList(int index, List<int> value)
        {
            string key = "IntegerList" + index;
            SetData(key, value);
        }


        #region helper
        /// <summary>
        /// Numbers and other IConvertible values read as their string form, so a stored 5 reads as
        /// "5"; null reads as "".
        /// </summary>
        public string GetString(string key)
        {
            return GetData<string>(key) ?? "";
        }
        /// <summary>
        /// A key holding an empty value is skipped, so the next key is tried.
        /// </summary>
        public string GetString(params string[] keys)
        {
            // For example, with PageId "" and Id "p1", GetString("PageId", "Id") returns "p1". A
            // call with one argument binds to GetString(string), not to this overload.
            foreach (string key in keys)
            {
                if (HasData(key))
                {
                    return GetData<string>(key) ?? "";
                }
            }
            return "";
        }
        /// <summary>
        /// Values are judged by ToString, so any non-null object with non-empty text, such as 0 or
        /// false, counts as present.
        /// </summary>
        public bool HasData(string key)
        {
            // A key whose value is null counts as empty.
            return ContainsKey(key) && !(this[key]?.ToString()).IsNullOrEmpty();
        }

        /// <summary>
        /// Convert.ChangeType needs IConvertible values: numbers or strings convert, but lists or
        /// textures that are not already the target type throw InvalidCastException.
        /// </summary>
        public T GetData<T>(string key)
        {
            // A missing key gives default(T): null for strings and lists, 0 for int.
            if (!ContainsKey(key)) return default(T);
            // Every read converts again; the converted value is never written back.
            return (T)System.Convert.ChangeType(this[key], typeof(T));
        }
        /// <summary>
        /// Stores the value as it is, so a later GetData converts it on each read.
        /// </summary>
        public void SetData(string key, object data)
        {
            // Because keys compare case-insensitively, SetData("text1", v) replaces an existing
            // "Text1" value, and the stored key keeps its original spelling.
            if (ContainsKey(key))
            {
                this[key] = data;
            }
            else
            {
                Add(key, data);
            }
        }
        #endregion

        #region Experiment

        /// <summary>
        /// The property list is fetched once per instance, on first use, and then reused.
        /// </summary>
        List<PropertyInfo> _properties;
        List<PropertyInfo> Properties
        {
            get
            {
                if (_properties == null)
                {
                    // Besides the properties declared here, the list includes those inherited from
                    // Dictionary, such as Count and Keys.
                    _properties = GetType().GetProperties().ToList();
                }
                return _properties;
            }
        }

        void AddCachedImages(string path, CachedTexture cacheTexture)
        {
            // A second load of the same path replaces the earlier entry.
            if (CachedImages.ContainsKey(path))
            {
                CachedImages[path] = cacheTexture;
            }
            else
            {
                CachedImages.Add(path, cacheTexture);
            }
        }
        /// <summary>
        /// The path is the cache key, so the same file reached through differently written paths is
        /// loaded twice.
        /// </summary>
        public Texture2D LoadTexture(string path)
        {
            // A hit returns the stored texture and refreshes its LastUsedTime through the Texture
            // getter.
            if (CachedImages.ContainsKey(path))
            {
                return CachedImages[path].Texture;
            }

            ImageHelper.GetDimensions(path);

            // The placeholder made with the cache entry is destroyed when the loaded texture
            // replaces it.
            CachedTexture cachedTexture = new CachedTexture();

            // Unity defers Object.Destroy until after the current Update loop; the next line drops
            // the reference to the placeholder.
            UnityEngine.Object.Destroy(cachedTexture.Texture);
            // The texture comes from the LoadTexture extension on the path string, and whatever it
            // returns is cached under that path.
            cachedTexture.SetTexture(path.LoadTexture());

            AddCachedImages(path, cachedTexture);

            // Reading Texture again stamps LastUsedTime, so a new entry starts with it set.
            return cachedTexture.Texture;
        }
        /// <summary>
        /// After JSON deserialization, copies entries whose keys match settable property names into
        /// those properties; any conversion failure is ignored and stops the remaining copies.
        /// </summary>
        [OnDeserialized]
        internal void OnDeserializedMethod(StreamingContext context)
        {
            try
            {
                // Of the properties declared in this class, only LayoutAssetPath has a setter. An
                // entry with that name, in any letter case, is converted with Convert.ChangeType
                // and assigned to it.
                foreach (var pro in Properties)
                {
                    if (pro.CanWrite && ContainsKey(pro.Name))
                    {
                        pro.SetValue(this, Convert.ChangeType(this[pro.Name], pro.PropertyType), null);
                    }
                }
            }
            catch
            {
            }
        }
        #endregion


        /// <summary>
        /// Lets an instance be used as a condition, true when it is not null.
        /// </summary>
        public static implicit operator bool(MMLayoutInfo info)
        {
            // Makes "if (info)" checks work; it compares the reference only, so an empty layout
            // still converts to true.
            return info != null;
        }
    }
    /// <summary>
    /// Case-insensitive key map for a product; named properties map to numbered keys, e.g. Price is
    /// Text2.
    /// </summary>
    public class MMProduct:Dictionary<string, object>
    {
        /// <summary>
        /// A field, not a property, so the deserialization hook never fills it and it lives outside
        /// the dictionary.
        /// </summary>
        public byte[] ColourBox;
        /// <summary>
        /// Case-insensitive, like MMLayoutInfo, so "name" and "Name" are one key.
        /// </summary>
        public MMProduct() : this(StringComparer.OrdinalIgnoreCase)
        {
        }
        MMProduct(IEqualityComparer<string> comparer) : base(comparer)
        {
        }

        public string GetText(int index)
        {
            return GetText("Text" + index);
        }
        public string GetText(string key)
        {
            return GetData<string>(key) ?? "";
        }
        /// <summary>
        /// These setters are private; outside code writes entries through the named properties
        /// below or through SetData and SetImage.
        /// </summary>
        void SetText(int index, string value)
        {
            string key = "Text" + index;
            SetData(key, value);
        }

        public int GetInteger(int index)
        {
            return GetInteger("Int" + index);
        }
        public int GetInteger(string key)
        {
            return GetData<int>(key);
        }
        void SetInteger(int index, int value)
        {
            string key = "Int" + index;
            SetData(key, value);
        }

        /// <summary>
        /// Image ids use the key ImageId{index}, separate from the ImageSource{index} keys that
        /// hold textures.
        /// </summary>
        public string GetImageID(int index)
        {
            return GetImageID("ImageId" + index);
        }
        public string GetImageID(string key)
        {
            return GetData<string>(key) ?? "";
        }
        void SetImageID(int index, string value)
        {
            string key = "ImageId" + index;
            SetData(key, value);
        }


        /// <summary>
        /// Video paths are stored under VideoPath{index} and returned as stored, with no base
        /// folder joined.
        /// </summary>
        public string GetVideoPath(int index)
        {
            return GetVideoPath("VideoPath" + index);
        }
        public string GetVideoPath(string key)
        {
            return GetData<string>(key) ?? "";
        }
        void SetVideoPath(int index, string value)
        {
            string key = "VideoPath" + index;
            SetData(key, value);
        }

        public string GetLink(int index)
        {
            return GetLink("Link" + index);
        }
        public string GetLink(string key)
        {
            return GetData<string>(key) ?? "";
        }
        void SetLink(int index, string value)
        {
            string key = "Link" + index;
            SetData(key, value);
        }

        public List<string> GetStringList(int index)
        {
            return GetStringList("StringList" + index);
        }
        public List<string> GetStringList(string key)
        {
            return GetData<List<string>>(key) ?? new List<string>();
        }
        void SetStringList(int index, List<string> value)
        {
            string key = "StringList" + index;
            SetData(key, value);
        }

        public List<int> GetIntegerList(int index)
        {
            return GetIntegerList("IntegerList" + index);
        }
        public List<int> GetIntegerList(string key)
        {
            return GetData<List<int>>(key) ?? new List<int>();
        }
        void SetIntegerList(int index, List<int> value)
        {
            string key = "IntegerList" + index;
            SetData(key, value);
        }


        public Texture2D GetImage(int index)
        {
            return GetImage("ImageSource" + index);
        }
        public Texture2D GetImage(string key)
        {
            // A Texture2D is not IConvertible, so any stored value that is not already a Texture2D
            // throws here.
            return GetData<Texture2D>(key) ?? null;
        }
        public void SetImage(int index, Texture2D value)
        {
            string key = "ImageSource" + index;
            SetData(key, value);
        }


        /// <summary>
        /// Same conversion as MMLayoutInfo.GetData: default(T) when the key is missing,
        /// Convert.ChangeType otherwise.
        /// </summary>
        public T GetData<T>(string key)
        {
            if (!ContainsKey(key)) return default(T);
            return (T)System.Convert.ChangeType(this[key], typeof(T));
        }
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

        /// <summary>
        /// Filled on the first deserialization and reused afterwards.
        /// </summary>
        List<PropertyInfo> Properties;
        /// <summary>
        /// Reflection copies stored values into properties after deserialization, such as Id; the
        /// first failed conversion stops the loop silently.
        /// </summary>
        [OnDeserialized]
        internal void OnDeserializedMethod(StreamingContext context)
        {
            if (Properties == null)
            {
                Properties = GetType().GetProperties().ToList();
            }
            try
            {
                foreach (var pro in Properties)
                {
                    // The named properties write through their setters, so an entry "Name": "Shoe"
                    // is copied into Text1, and GetText(1) then returns "Shoe".
                    if (ContainsKey(pro.Name))
                    {
                        pro.SetValue(this, Convert.ChangeType(this[pro.Name], pro.PropertyType), null);
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Auto-properties are separate from the dictionary entries and are only filled by the
        /// deserialization hook.
        /// </summary>
        public string Id { get; set; }
        /// <summary>
        /// DisplayType is also a plain auto-property, outside the dictionary.
        /// </summary>
        public string DisplayType { get; set; }
        /// <summary>
        /// MainImageId reads and writes ImageId1.
        /// </summary>
        public string MainImageId
        {
            get { return GetImageID(1); }
            set { SetImageID(1, value); }
        }
        /// <summary>
        /// Name through Colour map to the text keys in order: Name is Text1, Details Text3,
        /// Description Text4, ProductUrl Text5 and Colour Text6.
        /// </summary>
        public string Name
        {
            get { return GetText(1); }
            set { SetText(1, value); }
        }
        public string Price
        {
            get { return GetText(2); }
            set { SetText(2, value); }
        }
        public string Details
        {
            get { return GetText(3); }
            set { SetText(3, value); }
        }
        public string Description
        {
            get { return GetText(4); }
            set { SetText(4, value); }
        }
        public string ProductUrl
        {
            get { return GetText(5); }
            set { SetText(5, value); }
        }
        public string Colour
        {
            get { return GetText(6); }
            set { SetText(6, value); }
        }

        /// <summary>
        /// OtherImageIds is StringList1 and Sizes is StringList2. A missing list reads as a new
        /// empty list, so adding to it without assigning it back stores nothing.
        /// </summary>
        public List<string> OtherImageIds
        {
            get { return GetStringList(1); }
            set { SetStringList(1, value); }
        }
        public List<string> Sizes
        {
            get { return GetStringList(2); }
            set { SetStringList(2, value); }
        }

        /// <summary>
        /// Stores the Texture2D itself under ImageSource1.
        /// </summary>
        public Texture2D ProductImage
        {
            get { return GetImage(1); }
            set { SetImage(1, value); }
        }


        /// <summary>
        /// True for any non-null product, even one with no entries.
        /// </summary>
        public static implicit operator bool(MMProduct exists)
        {
            return exists != null;
        }
    }
}

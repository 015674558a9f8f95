/*
 * Loads translation tables from CSV, SQLite or JSON files into LanguageDic, which is keyed by
 * language code ignoring case. It then selects a current language and resolves keys, or strings
 * written as "{key}" and "{key:default}", against that language. Setting LanguageType cascades
 * into CurrentLanguageData and then LanguageSet, and the LanguageSet setter fires
 * OnLanguageChanged. LoadLocalizedData clears the old data, loads the file, picks English or the
 * first loaded code, then fires OnLocalizationDataChanged.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using Newtonsoft.Json;
using System.Text.RegularExpressions;

namespace LorbeRel
{
    public class LocalizationManager : ManagerBehaviour<LocalizationManager>
    {
        const string KEY = "Key";
        
        public LocalizationChanged OnLanguageChanging = new LocalizationChanged();
        public LocalizationChanged OnLanguageChanged = new LocalizationChanged();
        public LocalizationDataChanged OnLocalizationDataChanged = new LocalizationDataChanged();

        protected override void Awake()
        {
            // Registers this component as Instance when Unity wakes it.
            Instance = this;
        }
		
		#region ===== Local Data =====
		
        /// <summary>
        /// Matches a whole string wrapped in braces with at least one character inside, newlines
        /// included, so "{}" and "a{b}" are left untouched.
        /// </summary>
        public static Regex LocalFormat = new Regex(@"^\{([\W\w]+)\}$");

        /// <summary>
        /// The key allows only word characters before the first colon, and the rest is the default.
        /// "{a:b:c}" gives key "a" with default "b:c", while "{my-key:x}" fails here because of the
        /// hyphen.
        /// </summary>
        public static Regex LocalFormatWithDefault = new Regex(@"^\{([\w]+)\:([\w\W]+)\}$");

        public Dictionary<string, LocalizationData> LanguageDic { get; private set; } = new Dictionary<string, LocalizationData>(StringComparer.OrdinalIgnoreCase);

        LocalizationType _languageType;

        public LocalizationType LanguageType
        {
            get { return _languageType; }
            private set
            {
                _languageType = value;
                // Recomputed on every assignment, so the result is null when the type is null or
                // its code has no loaded data.
                CurrentLanguageData = !LanguageCode.IsNullOrEmpty() && LanguageDic.ContainsKey(LanguageCode)? LanguageDic[LanguageCode] : null;
            }
        }

        public string LanguageCode { get { return _languageType?.Code; } }

        public bool HasData { get { return LanguageDic.Count > 0; } }

        LocalizationData _currentLanguageData;

        public LocalizationData CurrentLanguageData
        {
            get { return _currentLanguageData; }
            private set
            {
                _currentLanguageData = value;
                // A missing language leaves LanguageSet null, and lookups then fall back to their
                // defaults.
                LanguageSet = CurrentLanguageData?.Items;
            }
        }

        LocalizationSet _languageSet;
        public LocalizationSet LanguageSet
        {
            get { return _languageSet; }
            private set
            {
                _languageSet = value;
                // Fires on every assignment, even with the same set, and always passes null as the
                // type argument.
                OnLanguageChanged.Invoke(this, null);
            }
        }

        public void ChangeLanguage(LocalizationType type)
        {
            LanguageType = type;
        }

        public void ChangeLanguage(string code)
        {
            // A code not registered as a LocalizationType resolves to null, which clears the
            // current language.
            ChangeLanguage(LocalizationType.GetTypeByCode(code));
        }

        /// <summary>
        /// Regex.Match throws ArgumentNullException for null text, so callers must pass a string.
        /// </summary>
        public string SerializeText(string text)
        {
            Match match = LocalFormat.Match(text);

            if (!match.Success)
                return text;

            // When the with-default pattern fails, the whole inside of the braces becomes the key,
            // so "{my-key:x}" looks up "my-key:x" with an empty default.
            Match matchWithDefault = LocalFormatWithDefault.Match(text);
            string key;
            string defaultValue = "";

            if (matchWithDefault.Success)
            {
                key = matchWithDefault.Groups[1].Value;
                defaultValue = matchWithDefault.Groups[2].Value;
            }
            else
            {
                key = match.Groups[1].Value;
            }

            return GetLocalizedValue(key, defaultValue);
        }

        public void LoadLocalizedData(string filePath)
        {
            // Clearing first keeps languages from an earlier file from mixing in, and setting the
            // type to null already fires OnLanguageChanged.
            InvalidateData();

            // An empty path still notifies listeners, passing an empty dictionary with no language
            // selected.
            if (filePath.IsNullOrEmpty())
            {
                OnLocalizationDataChanged.Invoke(LanguageDic);
                return;
            }
            switch (QuickMethods.GetPathType(filePath))
            {
                // Unknown extensions fall through to the CSV reader, and SQL paths are read as CSV
                // too.
                default:
                case ExtensionType.CSV:
                case ExtensionType.SQL:
                    LoadLocalizedDataFromCSV(filePath);
                    break;
                case ExtensionType.DB:
                    LoadLocalizedDataFromDB(filePath);
                    break;
                case ExtensionType.JSON:
                    LoadLocalizedDataFromJson(filePath);
                    break;
            }

            // English is preferred. Otherwise the first loaded code is used through the string
            // overload, which selects nothing when that code is not a registered LocalizationType.
            if (LanguageDic.ContainsKey(LocalizationType.EN.Code))
            {
                ChangeLanguage(LocalizationType.EN);
            }
            else
            {                
                ChangeLanguage(LanguageDic.Keys.FirstOrDefault());
            }

            // For a missing DB file, listeners get this event twice: once inside
            // LoadLocalizedDataFromDB and once here.
            OnLocalizationDataChanged.Invoke(LanguageDic);
        }

        void LoadLocalizedDataFromCSV(string link)
        {
            List<LocalizationCSV> datas = CSVReader.ReadPath<LocalizationCSV>(link);

            // Language codes come from the keys of the first row, and only when a Key column
            // exists.
            if (datas.Count > 0)
            {
                // 先讀取語系代碼
                LocalizationCSV mainData = datas[0];

                // Without a Key column nothing is loaded and LanguageDic stays empty.
                if (mainData.ContainsKey(KEY))
                {
                    foreach (string code in mainData.Keys)
                    {
                        //避免讀到"Key"也加入語系反應
                        if (!code.IsNullOrEmpty() && !code.Equals(KEY, StringComparison.OrdinalIgnoreCase))
                        {
                            AddLanguage(new LocalizationData() { Code = code });
                        }
                    }

                    // Each row feeds one entry per language. With columns Key, en, ja and a row
                    // whose Key is start, the en set gets start mapped to that row's en cell, and
                    // ja gets its own cell.
                    for (int i = 0; i < datas.Count; i++)
                    {
                        // 將每筆資料依照語系代碼反應
                        LocalizationCSV data = datas[i];
                        foreach (string languageCode in LanguageDic.Keys)
                        {
                            // A row missing one of the language columns makes the indexer throw
                            // KeyNotFoundException, and a null cell makes ToString throw.
                            AddLanguageValue(languageCode, data[KEY].ToString(), data[languageCode].ToString());
                        }
                    }
                }
            }

            datas = null;
        }

        void LoadLocalizedDataFromDB(string link)
        {
            // A missing file notifies listeners right away and leaves LanguageDic empty.
            if (!System.IO.File.Exists(link))
            {
                OnLocalizationDataChanged.Invoke(LanguageDic);
                return;
            }

            List<LocalizationDB> datas = new List<LocalizationDB>();
            // The connection is disposed before the rows are processed, so it stays open only for
            // the read.
            using(var db = new SQLite4Unity3d.SQLiteConnection(link, SQLite4Unity3d.SQLiteOpenFlags.ReadWrite | SQLite4Unity3d.SQLiteOpenFlags.Create, false))
            {
                datas = db.FindAll<LocalizationDB>("Language");
            }

            if (datas.Count > 0)
            {
                // 先讀取語系代碼
                LocalizationDB mainData = datas[0];

                // Same rules as the CSV reader: language codes come from the first row, and every
                // row must carry a Key column plus each language column.
                if (mainData.ContainsKey(KEY))
                {
                    foreach (string code in mainData.Keys)
                    {
                        //避免讀到"Key"也加入語系反應
                        if (!code.IsNullOrEmpty() && !code.Equals(KEY, StringComparison.OrdinalIgnoreCase))
                        {
                            AddLanguage(new LocalizationData() { Code = code });
                        }
                    }

                    for (int i = 0; i < datas.Count; i++)
                    {
                        // 將每筆資料依照語系代碼反應
                        LocalizationDB data = datas[i];
                        foreach (string languageCode in LanguageDic.Keys)
                        {
                            AddLanguageValue(languageCode, data[KEY].ToString(), data[languageCode].ToString());
                        }
                    }
                }
            }

            datas = null;
        }


        public void LoadLocalizedDataFromJson(string jsonPath)
        {
            string data = "";
            // A missing file leaves the text empty, and deserializing an empty string yields null,
            // so the method returns without loading anything.
            if (System.IO.File.Exists(jsonPath))
            {
                data = System.IO.File.ReadAllText(jsonPath);
            }
            LocalizationJson json = JsonConvert.DeserializeObject<LocalizationJson>(data);
            // This method is public and does not clear first, so calling it directly merges into
            // the loaded languages, replacing any with the same code.
            if (json == null || json.Languages == null) return;

            List<LocalizationData> Languages = json.Languages;
            for (int i = 0; i < Languages.Count; i++)
            {
                // Entries without a code are skipped, and each kept entry is stored whole with its
                // own item set.
                if (!Languages[i].Code.IsNullOrEmpty())
                {
                    AddLanguage(Languages[i]);
                }
            }
        }

        /// <summary>
        /// Values for a code that was never added are dropped. A repeated key overwrites, so the
        /// last row wins.
        /// </summary>
        protected void AddLanguageValue(string languageCode, string key, string value)
        {
            if (LanguageDic.ContainsKey(languageCode))
            {
                LocalizationData mainData = LanguageDic[languageCode];
                if (mainData.Items.ContainsKey(key))
                {
                    mainData.Items[key] = value;
                }
                else
                {
                    mainData.Items.Add(key, value);
                }
            }
        }

        protected void AddLanguage(LocalizationData data)
        {
            // A second language with the same code, ignoring case, replaces the first one's entire
            // data.
            if (LanguageDic.ContainsKey(data.Code))
            {
                LanguageDic[data.Code] = data;
            }
            else
            {
                LanguageDic.Add(data.Code, data);
            }
        }

        protected void RemoveLanguage(LocalizationData data)
        {
            if (LanguageDic.ContainsKey(data.Code))
            {
                LanguageDic.Remove(data.Code);
            }
        }

        protected void ClearLanguage()
        {
            LanguageDic.Clear();
        }

        protected void InvalidateData()
        {
            // Clearing the type cascades to null CurrentLanguageData and LanguageSet.
            ClearLanguage();
            LanguageType = null;
        }

        #endregion

        #region ===== 取得當前語系字串 =====
        public string GetLocalizedValue(ILocal target)
        {
            if (target == null)
                return "";

            // `!LanguageSet` relies on the implicit bool of LocalizationSet, so a null set returns
            // the target's default.
            if (target.Key.IsNullOrEmpty() || !LanguageSet)
                return target.DefaultValue;

            if (LanguageSet.ContainsKey(target.Key))
            {
                return LanguageSet[target.Key];
            }
            return target.DefaultValue;
        }

        public string GetLocalizedValue(string key, string defaultValue = "")
        {
            // An empty key or no current language returns the default, and an unknown key does the
            // same.
            if (key.IsNullOrEmpty() || !LanguageSet)
                return defaultValue;

            if (LanguageSet.ContainsKey(key))
            {
                return LanguageSet[key];
            }
            return defaultValue;
        }
        #endregion
    }
}

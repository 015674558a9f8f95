/*
 * A case-insensitive string-keyed property bag with lenient accessors. Missing keys read as an
 * empty string or as default instead of throwing, and SetProperty adds a new key or overwrites an
 * existing one.
 */
using LorbeRel.Tools;
using System;
using System.Collections.Generic;

namespace LorbeRel.Model
{
    public class MMEventProperties : Dictionary<string, object>
    {
        public MMEventProperties() : base(StringComparer.OrdinalIgnoreCase) { }
        public static implicit operator bool(MMEventProperties exists) => exists != null;
        public bool Contains(string key) => ContainsKey(key);

        public string GetProperty(string key)
        {
            if(!Contains(key))
            {
                return "";
            }
            return this[key].ToString();
        }
        public T GetProperty<T>(string key)
        {
            try
            {
                // Any conversion failure is caught and returns default. For example, "abc" read as
                // int gives 0.
                return Contains(key) ? (T)Convert.ChangeType(this[key], typeof(T)) : default;
            }
            catch
            {
                return default;
            }
        }

        public void SetProperty(string key, object value)
        {
            if (Contains(key))
            {
                this[key] = value;
            }
            else
            {
                Add(key, value);
            }
        }

        public bool CheckStringEquals(string key, string targetValue, bool IngoreCase = true)
        {
            // A missing key yields false. The comparison uses the string form returned by
            // GetProperty.
            if (Contains(key))
            {
                if (IngoreCase)
                {
                    return GetProperty(key).EqualsIgnoreCase(targetValue);
                }
                else
                {
                    return GetProperty(key).Equals(targetValue);
                }
            }
            return false;
        }

        public bool CheckValueEquals(string key, object targetValue)
        {
            // Uses object.Equals, so a boxed int 1 and the string "1" are not equal.
            return Contains(key) && Equals(this[key], targetValue);
        }
    }
}

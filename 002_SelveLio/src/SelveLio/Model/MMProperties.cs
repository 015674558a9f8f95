/*
 * A string-keyed bag of arbitrary values with helpers that test a key's runtime type and read a
 * value as a Boolean.
 */
using System;
using System.Collections.Generic;

namespace SelveLio.Model
{
    public class MMProperties : Dictionary<string,object>
    {
        public MMProperties()
        {
            
        }

        public static implicit operator Boolean(MMProperties exists)
        {
            return exists != null;
        }

        /// <summary>
        /// Needs an exact type match, so a stored int fails a check for long; the key test runs
        /// first, so a missing key gives false.
        /// </summary>
        public Boolean CheckKeyAndType(string key, Type type)
        {
            return this.ContainsKey(key) && this.GetPropertyType(key) == type;
        }

        /// <summary>
        /// Convert.ChangeType turns values such as the string "true" or the number 1 into true; a
        /// missing key throws KeyNotFoundException.
        /// </summary>
        public Boolean GetBoolean(string key)
        {
            return (Boolean)Convert.ChangeType(this[key], typeof(Boolean));
        }

        /// <summary>
        /// A missing key throws KeyNotFoundException here.
        /// </summary>
        public Type GetPropertyType(string key)
        {
            // A null value has no type, so CheckKeyAndType gives false for it.
            return this[key]?.GetType();
        }
    }
}

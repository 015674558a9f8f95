/*
 * One database row for localization, mapping column names to values, with column names matched
 * ignoring case.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace LorbeRel
{
    [Serializable]
    public class LocalizationDB : Dictionary<string, object>
    {
        public LocalizationDB() : base(StringComparer.OrdinalIgnoreCase)
        {

        }
    }
}

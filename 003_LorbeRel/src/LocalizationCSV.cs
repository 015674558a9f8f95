/*
 * One CSV row for localization, mapping column names to cells, with column names matched ignoring
 * case.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace LorbeRel
{
    [Serializable]
    public class LocalizationCSV : Dictionary<string, object>
    {
        public LocalizationCSV() : base(StringComparer.OrdinalIgnoreCase)
        {

        }
    }
}

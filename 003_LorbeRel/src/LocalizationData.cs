/*
 * One language's data: its code plus a key-to-text set whose keys are matched ignoring case.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace LorbeRel
{
    [Serializable]
    public class LocalizationData
    {
        public string Code;
        public LocalizationSet Items = new LocalizationSet();
    }

    [Serializable]
    public class LocalizationSet : Dictionary<string, string>
    {
        public LocalizationSet() : base(StringComparer.OrdinalIgnoreCase)
        {
        }

        /// <summary>
        /// Lets callers write `!set` to test for a missing set: the result is true when the
        /// reference is not null.
        /// </summary>
        public static implicit operator bool(LocalizationSet exists)
        {
            return exists != null;
        }
    }
}

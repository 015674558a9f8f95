using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace LorbeRel
{
    /// <summary>
    /// Arguments of an MME event from the pipe: the JSON object after the event name, keys ignoring case.
    /// </summary>
    public class MMEArgs : Dictionary<string, object>
    {
        public MMEArgs() : base(StringComparer.OrdinalIgnoreCase) { }

        /// <summary>
        /// A missing key yields an empty string.
        /// </summary>
        public string GetString(string key)
        {
            object value;
            return TryGetValue(key, out value) ? value?.ToString() : "";
        }

        public override string ToString()
        {
            return JsonConvert.SerializeObject(this);
        }
    }
}

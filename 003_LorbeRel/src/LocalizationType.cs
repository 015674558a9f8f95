/*
 * Registry of language codes. Each instance created with a non-empty code registers itself in
 * m_AllType, matched ignoring case, and a later instance with the same code replaces the earlier
 * one. Thirteen codes are predefined as static properties, and GetTypeByCode looks instances up by
 * code.
 */
using System;
using System.Collections.Generic;

namespace LorbeRel
{
    public class LocalizationType
    {
        /// <summary>
        /// Static initializers run in textual order, so this dictionary exists before the
        /// predefined instances below register into it.
        /// </summary>
        static Dictionary<string, LocalizationType> m_AllType = new Dictionary<string, LocalizationType>(StringComparer.OrdinalIgnoreCase);

        public static LocalizationType EN { get; } = new LocalizationType("en");
        public static LocalizationType ZH { get; } = new LocalizationType("zh");
        public static LocalizationType ZH_HANT { get; } = new LocalizationType("zh-Hant");
        public static LocalizationType FR { get; } = new LocalizationType("fr");
        public static LocalizationType DE { get; } = new LocalizationType("de");
        public static LocalizationType IN { get; } = new LocalizationType("in");
        public static LocalizationType JA { get; } = new LocalizationType("ja");
        public static LocalizationType MS { get; } = new LocalizationType("ms");
        public static LocalizationType TH { get; } = new LocalizationType("th");
        public static LocalizationType ES { get; } = new LocalizationType("es");
        public static LocalizationType VI { get; } = new LocalizationType("vi");
        public static LocalizationType RU { get; } = new LocalizationType("ru");
        public static LocalizationType AR { get; } = new LocalizationType("ar");

        public static LocalizationType GetTypeByCode(string code)
        {
            // Case is ignored, so "ZH-HANT" returns ZH_HANT, while null or an unregistered code
            // returns null.
            if (code != null && m_AllType.ContainsKey(code))
            {
                return m_AllType[code];
            }

            return null;
        }

        public string Code { get; private set; }

        protected LocalizationType(string code)
        {
            Code = code;

            // Instances with an empty code keep it but are never registered, so they cannot be
            // found by code.
            if (Code.IsNullOrEmpty())
            {
                return;
            }

            if (m_AllType.ContainsKey(Code))
            {
                // Re-registering a code replaces the stored instance, so lookups then return the
                // newest object.
                m_AllType[Code] = this;
            }
            else
            {
                m_AllType.Add(Code, this);
            }
        }
    }
}

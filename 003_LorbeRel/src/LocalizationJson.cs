/*
 * JSON root for localization files: a list of languages with their items.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace LorbeRel
{
    [Serializable]
    public class LocalizationJson
    {
        public List<LocalizationData> Languages;
    }
}

/*
 * Holds a localized string outside any GameObject, looked up from LocalizationManager by key with
 * a default. It can also parse the key and default out of a formatted text.
 */
using System;
using System.Text.RegularExpressions;

namespace LorbeRel
{
    public class LocalizedValue : ILocal, IDisposable
    {
        private LocalizationChanged OnLanguageChanged;

        #region ILocal Implementation

        public string Key {get;set;}
        public string DefaultValue {get;set;}
        public string Value {get;set;}

        #endregion

        private LocalizedValue()
        {
        }

        /// <summary>
        /// Subscribes to language changes, so Dispose must be called to unsubscribe. Value starts
        /// as the default and is then replaced by the manager's lookup.
        /// </summary>
        public LocalizedValue(string key, string defaultValue = "")
        {
            Key = key;
            DefaultValue = Value = defaultValue;
            OnLanguageChanged = ManagerBehaviour<LocalizationManager>.Instance.OnLanguageChanged;
            if (OnLanguageChanged != null)
            {
                OnLanguageChanged.AddListener(ChangeLocalizationText);
            }
            Value = ManagerBehaviour<LocalizationManager>.Instance.GetLocalizedValue(this);
        }


        private void ChangeLocalizationText(LocalizationManager manager, LocalizationType language)
        {
            Value = manager.GetLocalizedValue(this);
        }


        public void Dispose()
        {
            if (OnLanguageChanged != null)
            {
                OnLanguageChanged.RemoveListener(ChangeLocalizationText);
                OnLanguageChanged = null;
            }
        }

        /// <summary>
        /// Uses the private constructor, so the returned object reads its value once and does not
        /// follow later language changes.
        /// </summary>
        public static LocalizedValue CreateLocalizedValue(string formatText)
        {
            var localizedValue = new LocalizedValue();
            localizedValue.ResetWithFormatText(formatText);
            return localizedValue;
        }

        /// <summary>
        /// If the text does not match LocalFormat, the key is empty and the whole text becomes the
        /// default. On a match, LocalFormatWithDefault supplies the key and default from groups 1
        /// and 2; otherwise LocalFormat's group 1 is the key and the default is empty.
        /// </summary>
        public void ResetWithFormatText(string formatText)
        {
            Key = "";
            DefaultValue = formatText;
            Match match = LocalizationManager.LocalFormat.Match(formatText);
            if (match.Success)
            {

                Match matchWithDefault = LocalizationManager.LocalFormatWithDefault.Match(formatText);
                if (matchWithDefault.Success)
                {
                    Key = matchWithDefault.Groups[1].Value;
                    DefaultValue = matchWithDefault.Groups[2].Value;
                }
                else
                {
                    Key = match.Groups[1].Value;
                    DefaultValue = "";
                }
            }
            Value = ManagerBehaviour<LocalizationManager>.Instance.GetLocalizedValue(this);
        }
    }
}

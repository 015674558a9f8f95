/*
 * Shows a localized picture. LocalizationManager maps this component's key to a file path, and the
 * file is loaded from the MMApplication media folder into a RawImage or Image on the same object.
 * Initialize picks the target and remembers its original picture as the fallback. Start, run again
 * from OnEnable, subscribes to language changes and reads the current path, while OnDisable and
 * OnDestroy unsubscribe. Assigning FilePath reloads the picture only when the path actually
 * changes.
 */
#region

using System.IO;
using LorbeRel.Database;
using UnityEngine;
using UnityEngine.UI;

#endregion

namespace LorbeRel
{
    public class LocalizedImage : MonoBehaviour, ILocal
    {
        [SerializeField] public string _key = "";
        [SerializeField] public string _defaultValue = "";
        public bool SetNativeSize = true;

        /// <summary>
        /// True when the target is an Image, so loaded textures are wrapped in sprites.
        /// </summary>
        private bool IsSprite;
        private Image TargetImage;
        /// <summary>
        /// The picture present before localization, restored when the path is empty or the file is
        /// missing.
        /// </summary>
        private Sprite DefaultSprite;
        private RawImage TargetRawImage;
        private Texture DefaultTexture;
        private LocalizationChanged OnLanguageChanged;
        private string _filePath = "";
        private bool Initialized;

        #region Properties

        public string Key
        {
            get { return _key; }
            set { _key = value; }
        }

        public string DefaultValue
        {
            get { return _defaultValue; }
            set { _defaultValue = value; }
        }

        private string FilePath
        {
            get { return _filePath; }
            set
            {
                // Assigning the same path does nothing, so a repeated lookup does not reload the
                // file.
                if (_filePath != value)
                {
                    _filePath = value;
                    UpdateImageFile();
                }
            }
        }

        #endregion

        #region Unity Builtin Event

        private void Initialize()
        {
            if (Initialized) return;
            // The found component is assigned inside the condition and tested through Unity's bool
            // conversion. A RawImage takes precedence over an Image.
            if (TargetRawImage = GetComponent<RawImage>())
            {
                DefaultTexture = TargetRawImage.texture;
                IsSprite = false;
            }
            else if (TargetImage = GetComponent<Image>())
            {
                DefaultSprite = TargetImage.sprite;
                IsSprite = true;
            }
            else if (!GetComponent<MaskableGraphic>())
            {
                // With no graphic at all, a RawImage is added and DefaultTexture stays null.
                TargetRawImage = gameObject.AddComponent<RawImage>();
                IsSprite = false;
            }
            else
            {
                // Another kind of graphic already occupies the object, so the component removes
                // itself and Initialized stays false.
                Destroy(this);
                return;
            }
            Initialized = true;
        }

        protected void OnEnable()
        {
            // Re-subscribes and refreshes the picture each time the object is enabled.
            Start();
        }
    
        protected void OnDisable()
        {
            // Unsubscribes while disabled; OnEnable subscribes again and rereads the path.
            OnDestroy();
        }

        protected void Start()
        {
            Initialize();
            // A component that removed itself in Initialize does nothing more.
            if (!Initialized) return;
            OnLanguageChanged = ManagerBehaviour<LocalizationManager>.Instance.OnLanguageChanged;
            if (OnLanguageChanged != null)
            {
                // Start runs twice on first activation, once from OnEnable and once from Unity, so
                // removing first keeps a single subscription.
                OnLanguageChanged.RemoveListener(ChangeLocalizationText);
                OnLanguageChanged.AddListener(ChangeLocalizationText);
            }
            FilePath = ManagerBehaviour<LocalizationManager>.Instance.GetLocalizedValue(this);
        }

        private void ChangeLocalizationText(LocalizationManager manager, LocalizationType language)
        {
            // Only activeSelf is checked, so an object hidden by an inactive parent still reloads.
            if (!gameObject.activeSelf) return;
   

            FilePath = manager.GetLocalizedValue(this);
        }

        protected void OnDestroy()
        {
            // Outside play mode nothing is unsubscribed.
            if (!Application.isPlaying)
                return;
            if (OnLanguageChanged != null)
            {
                OnLanguageChanged.RemoveListener(ChangeLocalizationText);
                OnLanguageChanged = null;
            }
        }

        #endregion

        #region Support

        private void UpdateImageFile()
        {
            // An empty path restores the original picture.
            if (QuickMethods.IsNullOrEmpty(FilePath))
            {
                ResetImageToDefault();
                return;
            }
            // The word Null, in any letter case and ignoring surrounding spaces, blanks the image
            // instead of restoring the default.
            if (FilePath.Trim().Equals("Null", System.StringComparison.OrdinalIgnoreCase))
            {
                ClearTexture();
                return;
            }
            // Paths are relative to MediaAssetPath; Path.Combine returns an absolute path
            // unchanged.
            var path = Path.Combine(MMApplication.Instance.MediaAssetPath, _filePath);
            if (File.Exists(path))
            {
                var texture = ResourcesTool.LoadTexture(path);
                UpdateTexture(texture);
                return;
            }

            // A path that names no existing file also falls back to the default.
            ResetImageToDefault();
        }

        private void UpdateTexture(Texture2D texture)
        {
            if (IsSprite)
            {
                // The sprite spans the whole texture, with a centred pivot and 100 pixels per
                // unit.
                var sprite = Sprite.Create(texture,
                    new Rect(0.0f, 0.0f, texture.width, texture.height),
                    new Vector2(0.5f, 0.5f),
                    100.0f);

                SetSprite(sprite);
            }
            else SetTexture(texture);
        }

        private void ClearTexture()
        {
            // Both setters are called because only one target is set, and each ignores a missing
            // target.
            SetSprite(null);
            SetTexture(null);
        }

        private void SetTexture(Texture2D texture)
        {
            if (TargetRawImage)
            {
                TargetRawImage.texture = texture;
                if (SetNativeSize)
                {
                    // With native sizing on, a cleared picture shrinks the rect to zero so no
                    // empty box remains.
                    if (TargetRawImage.texture)
                        TargetRawImage.SetNativeSize();
                    else
                        TargetRawImage.rectTransform.sizeDelta = Vector2.zero;
                }
            }
        }

        private void SetSprite(Sprite sprite)
        {
            if (TargetImage)
            {
                TargetImage.sprite = sprite;
                if (SetNativeSize)
                {
                    if (TargetImage.sprite)
                        TargetImage.SetNativeSize();
                    else
                        TargetImage.rectTransform.sizeDelta = Vector2.zero;
                }
            }
        }

        private void ResetImageToDefault()
        {
            if (IsSprite)
            {
                // Native size is reapplied to the default picture as well.
                TargetImage.sprite = DefaultSprite;
                if (SetNativeSize) TargetImage.SetNativeSize();
                return;
            }
            TargetRawImage.texture = DefaultTexture;
            if (SetNativeSize)
                TargetRawImage.SetNativeSize();
        }

        #endregion
    }
}

/*
 * Keys of a VR keyboard report their label text through a click delegate. Init must run before
 * SetKeyText, since it looks up the "Text" child, an optional "Image" child and the Button.
 * Ordinary keys fire through the Button's onClick listener, which SetKeyText wires. Keys whose
 * label is in the repeat list fire on pointer down instead, and while held they repeat from
 * FixedUpdate after a delay.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Linq;

namespace VRKeyboard
{
    public class VRKeyboardBase : VRKeyboardData
    {
        /// <summary>
        /// Receives the key's current label text on each press; while it is null, presses are
        /// dropped.
        /// </summary>
        public VRKeyboardBtnClick OnVRKeyboardBtnClick;
        public VRKeyboardBtnPointer OnVRKeyboardBtnPointer;
        protected bool Initialized;

        public delegate void VRKeyboardBtnClick(string value);
        public delegate void VRKeyboardBtnPointer(string value,bool param);
    }
    public class VRKeyboardButton : VRKeyboardBase, IPointerDownHandler, IPointerUpHandler
    {
        private Button button;
        private Text label;
        private Image icon;
        private float timer;
        public bool _IsPressed;

        public bool IsPressed
        {
            get
            {
                return _IsPressed;
            }
            set
            {
                if (_IsPressed != value)
                {
                    _IsPressed = value;
                }
            }
        }

        private float repeatPressSpeed = 0.06f;
        private float repeatPressDelay = 1f;
        private float lastPressTime;
        /// <summary>
        /// Keys with these labels get no onClick listener from SetKeyText and use press-and-hold
        /// repeat instead.
        /// </summary>
        private string[] repeatButtons = new string[] { "BACK" };
        private bool firstBackspace;

        void OnDestroy()
        {
            // The button field is set only by Init, so the listener is removed only after Init has
            // run.
            if (Initialized)
            {
                button.onClick.RemoveListener(HandleClick);
            }
        }

        public void Init()
        {
            if (!Initialized)
            {
                Transform imageTransform = transform.Find("Image");
                if (imageTransform != null)
                {
                    icon = imageTransform.GetComponent<Image>();
                }

                label = transform.Find("Text").GetComponent<Text>();
                // The text label is shown only when the key has no icon child.
                label.enabled = icon == null;

                button = transform.GetComponent<Button>();
                Initialized = true;
            }

        }

        public void SetKeyText(string value, bool ignoreIcon = false)
        {
            label.text = value;
            if (icon != null)
            {
                label.enabled = ignoreIcon;
                icon.enabled = !ignoreIcon;
            }

            // Removing before adding keeps repeated SetKeyText calls from registering HandleClick
            // twice.
            if (!repeatButtons.Contains(label.text))
            {
                button.onClick.RemoveListener(HandleClick);
                button.onClick.AddListener(HandleClick);
            }
        }

        private void HandleClick()
        {
            if (OnVRKeyboardBtnClick != null)
            {
                OnVRKeyboardBtnClick(label.text);
            }
        }

        public void OnPointerDown(PointerEventData data)
        {
            if (repeatButtons.Contains(label.text))
            {
                HandleClick();
            }

            IsPressed = true;
            // Resetting lastPressTime to 0 restarts the repeat count for the new hold.
            lastPressTime = 0;
        }

        public void OnPointerUp(PointerEventData data)
        {
            IsPressed = false;
            timer = 0;
        }


        private void FixedUpdate()
        {
            if (IsPressed)
            {
                timer += Time.fixedDeltaTime;

                if (repeatButtons.Contains(label.text))
                {
                    if (timer > repeatPressDelay)
                    {
                        // With a delay of 1 and a speed of 0.06, at a timer of 1.02 the floor of
                        // 1.02/0.06 is 17, which is above 0. One click fires and lastPressTime
                        // becomes 17. The next click waits until the floor reaches 18, near 1.08.
                        // A fixed step fires at most one click.
                        if (Mathf.Floor(timer / repeatPressSpeed) > lastPressTime)
                        {
                            lastPressTime = Mathf.Floor(timer / repeatPressSpeed);
                            HandleClick();
                        }
                    }
                }
            }

        }
    }
}

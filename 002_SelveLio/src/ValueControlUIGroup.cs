/*
 * Binds a decrease button, an increase button, an enable toggle and a value label into one clamped
 * numeric control that reports changes through UnityEvents. Initialize must be called to attach
 * the listeners. After that, each click steps CurrentValue by ValueChanged and the toggle drives
 * Enabled.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

[Serializable]
public class ValueChangedEvent : UnityEngine.Events.UnityEvent<float> { }

/// <summary>
/// 自動でコンポーネント関連付けて、値の変更を行うクラス
/// </summary>
[Serializable]
public class ValueControlUIGroup
{
    // ボタンに入ってる奴をここに入れて
    public Button DecreaseButton;
    public Button IncreaseButton;
    public Toggle EnableToggle;
    public Text LabelValue;


    public float ValueChanged = 0.1f;

    public float MinValue = 0f;
    public float MaxValue = 1f;


    public float _currentValue = 0f;
    public float CurrentValue
    {
        get
        {
            return _currentValue;
        }

        set
        {
            // Clamping happens before the label and event, e.g. with MaxValue 1, 0.95 + 0.1 gives
            // 1.05, which is stored as 1 and shown as "1.00".
            _currentValue = Mathf.Clamp(value, MinValue, MaxValue);
            if (LabelValue)
            {
                LabelValue.text = _currentValue.ToString("F2");
            }

            OnValueChanged.Invoke(_currentValue);
        }
    }

    public ValueChangedEvent OnValueChanged = new ValueChangedEvent();

    bool _enabled = true;
    public bool Enabled
    {
        get
        {
            return _enabled;
        }
        set
        {
            _enabled = value;
            if (DecreaseButton)
            {
                // Only the Button component's enabled flag changes, so the buttons stop reacting
                // to clicks without being hidden.
                DecreaseButton.enabled = _enabled;
            }
            if (IncreaseButton)
            {

                IncreaseButton.enabled = _enabled;
            }

            OnEnabledChanged.Invoke(_enabled);
        }
    }

    public Toggle.ToggleEvent OnEnabledChanged = new Toggle.ToggleEvent();

    public void Initialize()
    {
        if (DecreaseButton)
        {
            DecreaseButton.onClick.AddListener(() => CurrentValue -= ValueChanged);
        }
        if (IncreaseButton)
        {
            IncreaseButton.onClick.AddListener(() => CurrentValue += ValueChanged);
        }

        if (EnableToggle)
        {
            EnableToggle.onValueChanged.AddListener((isOn) => Enabled = isOn);
        }

        // Reassigning the serialized value applies the clamp, writes the label and fires
        // OnValueChanged once during setup.
        CurrentValue = _currentValue;
    }


    /// <summary>
    /// Lets callers write if (group) as a null check, in the same way as Unity components.
    /// </summary>
    public static implicit operator bool(ValueControlUIGroup exists)
    {
        return exists != null;
    }
}

/*
 * Drives an idle panel that shows the current time and an animated message. Assigning
 * DisplayMessage restarts a coroutine that first erases the current text from the front, then
 * types the new message in. Initialize runs only once, switches off automatic state display and
 * runs the base Start; Start calls it, and other code may call it earlier.
 */
using System;
using System.Collections;

using UnityEngine;
using UnityEngine.UI;

using LorbeRel;

public class MainIdlePanelController : AppStateViewController
{
    [ComponentMappingAttribute(null)]
    public Text TimeText;
    [ComponentMappingAttribute(null)]
    public Text MessageText;

    private string _displayMessage = "";
    public string DisplayMessage
    {
        get
        {
            return _displayMessage;
        }
        set
        {
            _displayMessage = value;
            // Every assignment restarts the animation, even when the value is unchanged.
            ResetTextAnimation();
        }
    }

    public void Initialize()
    {
        if (this.Initialized) return;
        _initialized = true;

        this.AutoUpdateStateDisplay = false;
        // The override calls base Start only through this guarded path, so it runs at most once.
        base.Start();

        this._displayMessage = "";
        if(MessageText)
            this.MessageText.text = "";

    }

    protected override void Start()
    {
        Initialize();
    }

    protected override void Update()
    {
        // Refresh Time
        base.Update();
        // The clock is refreshed only while the panel is displayed.
        if (!_isDisplay)
            return;

        if (TimeText)
        {
            var currentTime = DateTime.Now;
            // HH gives a 24-hour clock, e.g. 14:05.
            String format = (currentTime.Millisecond <= 500) ? "HH:mm" : "HH:mm";
            TimeText.text = currentTime.ToString(format);
        }

    }

    #region Animation

    private void ResetTextAnimation()
    {
        if (!MessageText)
            return;

        // The running animation and the removal or display it waits on are stopped, so two never
        // write the text at once.
        this.StopAllCoroutines();
        this.StartCoroutine(this.TextAnimation());
    }

    public IEnumerator TextAnimation()
    {
        // Each step is awaited, so typing starts only after the old text is erased.
        yield return StartCoroutine(RemoveText());
        yield return StartCoroutine(DisplayText());
    }

    public IEnumerator RemoveText()
    {
        var oriText = MessageText.text;
        int TextLength = oriText.Length;
        float timeRatio = 0f;

        if (TextLength == 0)
        {
            MessageText.text = oriText;
            yield break;
        }
        yield return new WaitUntil(() =>
        {
            // Erasing takes 0.3 s on an ease-out curve: with 11 characters at ratio 0.5, t is 0.75
            // and startIdx is (int)(0.75 * 10) = 7, leaving the last 4 characters; the final
            // character stays until DisplayText replaces it.
            timeRatio += Time.deltaTime / 0.3f;
            timeRatio = Mathf.Clamp(timeRatio, 0f, 1f);

            var t = (1 - Mathf.Pow((timeRatio - 1), 2));

            int startIdx = (int)(t * (TextLength - 1));
            MessageText.text = oriText.Substring(startIdx, TextLength - startIdx);
            // Clamp returns exactly 1 at the end, so the exact comparison does end the wait.
            return timeRatio == 1f;
        });
    }
    public IEnumerator DisplayText()
    {
        var oriText = _displayMessage;
        int TextLength = oriText.Length;
        float timeRatio = 0f;

        if (TextLength == 0)
        {
            // An empty message clears the text at once.
            MessageText.text = oriText;
            yield break;
        }
        yield return new WaitUntil(() =>
        {
            // delta time
            timeRatio += Time.deltaTime / 0.8f;
            // Typing takes 0.8 s: a 10-character message at ratio 0.5 gives t 0.75 and shows its
            // first 7 characters.
            timeRatio = Mathf.Clamp(timeRatio, 0f, 1f);

            var t = (1 - Mathf.Pow((timeRatio - 1), 2));

            MessageText.text = oriText.Substring(0, (int)(t * TextLength));
            return timeRatio == 1f;
        });
    }

    #endregion
}

/*
 * Base behaviour for mod-loaded components that turns flag changes into virtual hooks. A new
 * InState value calls StateStart or StateEnd, a new IsDisplay value calls UpdateVisibility, and
 * OnInitialize sets Initialized. Subclasses override the empty hooks.
 */
using UMod;
using UnityEngine;
using UnityEngine.UI;

public class AssetModelController : ModScriptBehaviour {

    protected bool _inState;
    protected bool _initialized;

    /// <summary>
    /// Pauses or unpauses the app.
    /// </summary>
    public bool InState
    {
        get { return _inState; }
        set
        {
            // Assigning the current value again does nothing, so StateStart and StateEnd run only
            // on a real transition.
            if (_inState != value)
            {
                _inState = value;

                if (_inState)
                {
                    StateStart();
                }
                else
                {
                    StateEnd();
                }
            }
        }
    }

    /// <summary>
    /// Starts true, so the first UpdateVisibility call comes when something sets it to false.
    /// </summary>
    protected bool _isDisplay = true;

    public bool IsDisplay
    {
        get { return _isDisplay; }
        set
        {
            if (_isDisplay != value)
            {
                _isDisplay = value;

                UpdateVisibility();
            }
        }
    }

    protected virtual void UpdateVisibility()
    {
    }

    protected virtual void StateStart()
    {
    }

    protected virtual void StateEnd()
    {
    }

    public virtual void ResetData()
    {
    }

    /// <summary>
    /// Gets a value indicating whether this instance is initialized.
    /// </summary>
    /// <value><c>true</c> if initialized; otherwise, <c>false</c>.</value>
    public bool Initialized
    {
        get { return _initialized; }
    }

    public virtual void OnInitialize()
    {
        // Overrides must call this base method, or Initialized stays false.
        _initialized = true;
    }

    public virtual void OnDispose()
    {
    }
}

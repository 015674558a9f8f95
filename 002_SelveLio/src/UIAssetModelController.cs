/*
 * Fades a UI object's CanvasGroup in or out over displayTime seconds when the base class asks for
 * a visibility update, and offers lookups of descendant transforms by name. CanvasGroup is fetched
 * or added on demand. CanvasAlpha clamps the value and turns off interaction and raycast blocking
 * at zero alpha. UpdateVisibility restarts a coroutine that moves a linear ratio toward 1 or 0
 * each frame, and CanvasAlphaRatio turns that ratio into an eased alpha. Name lookups use either a
 * cache of all descendants or a depth-first search from a given transform.
 */
using UnityEngine;

public class UIAssetModelController : AssetModelController
{
    /// <summary>
    /// Seconds for a full fade between hidden and shown; not serialized by Unity, so it stays 1
    /// unless code sets it.
    /// </summary>
    [System.NonSerialized]
    public float displayTime = 1;
    public bool AutoUpdateDisplayByState = true;

    protected CanvasGroup _canvasGroup; // UI control
    Coroutine _visibilityCoroutine;
    float _canvasAlphaRatio = 1;
    /// <summary>
    /// Holds the linear fade progress, clamped to 0..1, and maps it to alpha with an ease: showing
    /// gives 1 - (1 - r)^4, hiding gives r^4. At r = 0.5 that is 0.9375 when showing and 0.0625
    /// when hiding; both give 0 at r = 0 and 1 at r = 1.
    /// </summary>
    float CanvasAlphaRatio
    {
        get
        {
            return _canvasAlphaRatio;
        }
        set
        {
            _canvasAlphaRatio = Mathf.Clamp(value, 0, 1);
            CanvasAlpha = _isDisplay ? 1 - Mathf.Pow(1 - _canvasAlphaRatio, 4) : Mathf.Pow(_canvasAlphaRatio, 4);
        }
    }

    public float CanvasAlpha
    {
        get
        {
            if (!CanvasGroup)
            {
                return 0;
            }
            return CanvasGroup.alpha;
        }
        set
        {
            if (CanvasGroup)
            {
                CanvasGroup.alpha = Mathf.Clamp(value, 0, 1);
                CanvasGroup.interactable = (CanvasGroup.alpha == 0) ? false : true; // 투명도가 0일 때 child 까지 상호작용 안되게 막음
                CanvasGroup.blocksRaycasts = (CanvasGroup.alpha == 0) ? false : true; // 투명도가 0일 때 child 까지 상호작용 안되게 막음
            }
        }
    }

    /// <summary>
    /// Returns the cached group, otherwise the one on this object, otherwise a newly added one.
    /// </summary>
    public CanvasGroup CanvasGroup
    {
        get
        {
            if(!_canvasGroup || !_canvasGroup.gameObject)
            {
                _canvasGroup = GetComponent<CanvasGroup>();
                if (!_canvasGroup)
                {
                    _canvasGroup = gameObject.AddComponent<CanvasGroup>();
                }
            }
            return _canvasGroup;
        }
    }

    void Awake()
    {
        // Reading CanvasGroup here adds the component if it is missing, so it exists before any
        // fade runs.
        if (!CanvasGroup)
        {
            Debug.Log("UI Error");
        }
    }

    protected void Hide()
    {
        // At a ratio of 0 both alpha formulas give 0, so the group goes fully transparent
        // whichever way _isDisplay stood.
        CanvasAlphaRatio = 0;
        _isDisplay = false;
        SetVisibility();
    }

    protected override void UpdateVisibility()
    {
        if (CanvasGroup)
        {
            if (_visibilityCoroutine != null)
            {
                // The running fade is stopped first so two coroutines never move the ratio at
                // once; the new one continues from the current ratio.
                StopCoroutine(_visibilityCoroutine);
            }
            _visibilityCoroutine = StartCoroutine(SetVisibility());
        }
    }

    protected System.Collections.IEnumerator SetVisibility()
    {
        do
        {
            // Adds deltaTime/displayTime per frame when showing and subtracts it when hiding; with
            // displayTime 1 at 60 frames per second a full fade takes about 60 frames. The
            // do-while takes one step even at an end value, so alpha is recomputed before the loop
            // stops at 0 or 1.
            CanvasAlphaRatio += Time.deltaTime / (_isDisplay ? displayTime : -displayTime);
            yield return null;
        }
        while (CanvasAlphaRatio > 0 && CanvasAlphaRatio < 1);
    }

    System.Collections.Generic.Dictionary<string, Transform> _childTransforms;
    float getChildTime = 0;
    System.Collections.Generic.Dictionary<string, Transform> ChildTransforms
    {
        get
        {
            // The name cache is rebuilt when missing or at least 600 seconds of real time old;
            // until then added, renamed or removed children are not reflected.
            if(_childTransforms == null || Time.realtimeSinceStartup - getChildTime >= 600)
            {
                getChildTime = Time.realtimeSinceStartup;
                _childTransforms = new System.Collections.Generic.Dictionary<string, Transform>();

                FindChildAndStore(transform);
            }
            return _childTransforms;
        }
    }

    /// <summary>
    /// 해당 트랜스폼의 하위 객체 전부를 딕셔너리로 만듦
    /// </summary>
    void FindChildAndStore(Transform tra)
    {
        foreach (Transform child in tra)
        {
            // On duplicate names the first one met in depth-first order is kept.
            if (!_childTransforms.ContainsKey(child.name))
            {
                _childTransforms.Add(child.name, child);
            }
                
            FindChildAndStore(child);
        }
    }

    /// <summary>
    /// Returns trans itself when its name matches; otherwise it searches each child through
    /// GetChildByName, which calls back here. Each child subtree without a match therefore logs a
    /// message before the search moves on, and the result is null when nothing matches.
    /// </summary>
    Transform SearchChildByName(string name, Transform trans)
    {
        if (trans && trans.name == name)
        {
            return trans;
        }

        Transform child = null;
        foreach (Transform t in trans)
        {
            child = GetChildByName(name, t);
            if (child)
            {
                return child;
            }
        }

        return child;
    }

    /// <summary>
    /// With a transform, searches depth-first from it; without one, looks the name up in the cached
    /// descendants of this object.
    /// </summary>
    protected Transform GetChildByName(string name, Transform trans = null)
    {
        if (trans)
        {
            var res = SearchChildByName(name, trans);
            if (!res)
            {
                Debug.Log("[GetChildByName(string name)] Unable to Get Child: " + name);
            }
            return res;
        }
        else
        {
            if (ChildTransforms.ContainsKey(name))
            {
                return ChildTransforms[name];
            }
            else
            {
                Debug.Log("[GetChildByName(string name)] Unable to Get Child: " + name);
                return null;
            }
        }
    }

    protected GameObject GetChildObjectByName(string name, Transform parent = null)
    {
        if (parent)
        {
            var hit = GetChildByName(name, parent);
            if (hit)
            {
                return hit.gameObject;
            }
        }
        else
        {
            if (ChildTransforms.ContainsKey(name))
            {
                return ChildTransforms[name].gameObject;
            }
        }
        Debug.Log("[GetChildByName(string name, Transform parent)] Unable to Get Child: " + name + " - parent: " + parent);
        return null;
    }

    /// <summary>
    /// A found child without a T component yields null without logging.
    /// </summary>
    protected T GetChildByName<T>(string name, Transform parent = null) where T : Component
    {
        if (parent)
        {
            var hit = GetChildByName(name, parent);
            if (hit)
            {
                return hit.GetComponent<T>();
            }
        }
        else
        {
            if (ChildTransforms.ContainsKey(name))
            {
                return ChildTransforms[name].GetComponent<T>();
            }
        }
        Debug.Log("[GetChildByName<T>(string name, Transform parent)] Unable to Get Child: " + name + " - parent: " + parent);
        return default(T);
    }

    protected T GetChildByName<T>(string name, bool AddComponentIfNull, Transform parent = null) where T : Component
    {
        Transform trans = null;
        if (parent)
        {
            trans = GetChildByName(name, parent);
        }
        else
        {
            if (ChildTransforms.ContainsKey(name))
            {
                trans = ChildTransforms[name];
            }
        }
        if (trans)
        {
            // T is added only when requested and missing, so an existing component is returned as
            // it is.
            if (AddComponentIfNull && !trans.GetComponent<T>())
            {
                trans.gameObject.AddComponent<T>();
            }
            return trans.GetComponent<T>();
        }

        Debug.Log("[GetChildByName<T>(string name, bool AddComponentIfNull, Transform parent)] Unable to Get Child: " + name + " - parent: " + parent);
        return default(T);
    }
}

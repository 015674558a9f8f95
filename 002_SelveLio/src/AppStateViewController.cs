using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using LorbeRel;
using UnityEngine;

/// <summary>
/// Base of a view (a panel) that is shown or hidden with the app's state. Start binds the
/// [ComponentMapping] fields to the components of the same-named children; IsDisplay shows or hides
/// the view through its CanvasGroup. With AutoUpdateStateDisplay, Update shows the view while the
/// running app is in one of DisplayStateNames (any state when the list is empty).
/// </summary>
public class AppStateViewController : MonoBehaviour
{
    protected bool _initialized;
    protected bool _isDisplay = true;

    public List<string> DisplayStateNames = new List<string>();

    public bool Initialized
    {
        get { return _initialized; }
    }

    public bool AutoUpdateStateDisplay { get; set; } = true;

    public bool IsDisplay
    {
        get { return _isDisplay; }
        set
        {
            _isDisplay = value;
            UpdateVisibility();
        }
    }

    protected virtual void Start()
    {
        var fields = GetType().GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance)
            .Where(field => field.IsDefined(typeof(ComponentMappingAttribute), false));
        foreach (var field in fields)
        {
            if (field.GetValue(this) as Object)
                continue;
            var attribute = (ComponentMappingAttribute)field.GetCustomAttributes(typeof(ComponentMappingAttribute), false)[0];
            var child = FindChild(transform, attribute.GameObjectName ?? field.Name);
            if (child)
                field.SetValue(this, child.GetComponent(field.FieldType));
        }
        UpdateVisibility();
    }

    protected virtual void Update()
    {
        if (!AutoUpdateStateDisplay || !AppController.Main)
            return;
        var state = AppController.Main.MainState;
        var display = DisplayStateNames.Count == 0 || (state && DisplayStateNames.Any(name => state.IsEquals(name)));
        if (display != _isDisplay)
            IsDisplay = display;
    }

    protected virtual void UpdateVisibility()
    {
        var canvasGroup = GetComponent<CanvasGroup>();
        if (!canvasGroup)
            return;
        canvasGroup.alpha = _isDisplay ? 1f : 0f;
        canvasGroup.interactable = _isDisplay;
        canvasGroup.blocksRaycasts = _isDisplay;
    }

    private static Transform FindChild(Transform parent, string name)
    {
        foreach (Transform child in parent)
        {
            if (child.name == name)
                return child;
            var found = FindChild(child, name);
            if (found)
                return found;
        }
        return null;
    }
}

/*
 * Debug overlay, toggled with F9, that shows the EventSystem's selected object and the front-most
 * UI element under the mouse. Update raycasts only while the overlay is shown and stores the hit
 * as text, and OnGUI draws both lines in a box.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System.Collections.Generic;
using System.Linq;

public class UiHierarchyControl : MonoBehaviour {

    private string PointTarget = "";
    public bool IsShow;

    void Start () {
        var es = EventSystem.current;

        // DontDestroyOnLoad applies to root objects, so it is called only when this has no parent.
        if (transform.parent == null)
        {
            // UI 조절 창은 파괴되지 않도록 한다.
            DontDestroyOnLoad(gameObject);
        }
    }

    void OnGUI()
    {
        if (!IsShow)
        {
            return;
        }

        var formatedText = "";
        var es = EventSystem.current;

        formatedText += "currentSelectedGameObject: " + (es.currentSelectedGameObject ? es.currentSelectedGameObject.name : "NULL") + System.Environment.NewLine;
        formatedText += "PointTarget: " + (string.IsNullOrEmpty(PointTarget) ? "NULL" : PointTarget) + System.Environment.NewLine;


        // The box is 100 pixels tall and starts 50 above mid-screen, so it sits vertically centred
        // at the left edge.
        GUI.Box(new Rect(0, Screen.height/2-50, 400, 100), formatedText);
    }

    void Update()
    {
        if (Input.GetKeyDown(KeyCode.F9))
        {
            IsShow = !IsShow;
        }

        if (!IsShow)
        {
            return;
        }

        // When the pointer is off UI, the previous target text is kept.
        if (EventSystem.current.IsPointerOverGameObject())
        {
            var ped = new PointerEventData(EventSystem.current)
            {
                position = Input.mousePosition
            };
            var raycastResults = new List<RaycastResult>();
            EventSystem.current.RaycastAll(ped, raycastResults);

            if (raycastResults.Count != 0)
            {
                // RaycastAll sorts its results, so the first is the front-most hit.
                var firstObject = raycastResults.First().gameObject;
                PointTarget = "[" + firstObject.GetType() + "] " + firstObject.name;
            }
            else
            {
                PointTarget = "";
            }
        }
    }

    void OnEnable () {
	}

	void OnDisable () {
	}
}

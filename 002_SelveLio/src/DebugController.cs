/*
 * Slides a debug panel down from the top of the screen and opens debug tools from it, by keyboard
 * or by touch. The shared show flag is flipped by the toggle key, by a corner-tap-then-swipe
 * gesture in checkTrigger, or by any tool toggle. checkTrigger turns that flag into a target
 * offset, and Update eases the panel towards it every frame.
 */
using UnityEngine;


public class DebugController : MonoBehaviour {
    private bool show = false;

    public RectTransform MainPanel;
    public KeyCode toggleKey = KeyCode.F12;
    public float rateOfChange = 10;
    public int swipeDistance = 50;
    public int triggerWidth = 150;
    public int triggerHeight = 100;
    public float timeExpire = 3;
    private float timer = 3;
    private int touchCount = 0;

    protected static bool showConsole = false;
    protected static bool showVirtualDressDebug = false;
    protected static bool showDebug = false;

    private FlowLayoutGroup FlowLayout;

    private float initialMousePosition;
    private float transition;
    private float initialUp;
    void Start() {
        
        // Kept across scene loads so the panel state and gesture counters persist.
        DontDestroyOnLoad(gameObject);
        if ( !MainPanel ) {
            GameObject obj = GameObject.Find( "DebugPanel" );
            MainPanel = obj.GetComponent<RectTransform>();
        }

        // Record the resting height, then park the panel one panel height above it so it starts
        // hidden; e.g. a rest y of 0 and a height of 300 put it at y 300.
        initialUp = MainPanel.localPosition.y;
        transition = MainPanel.rect.height;
        MainPanel.localPosition = new Vector3( 0, initialUp + transition, 0 );
    }

    void Update() {
        if( Input.GetKeyDown( toggleKey ) ) {
            show = !show;
        }

        // The letter shortcuts only work while the panel is open.
        if( show ) {
            if( Input.GetKeyDown( KeyCode.V ) ) {
                ToggleVersion();
            }
            if( Input.GetKeyDown( KeyCode.D ) ) {
                ToggleDressing();
            }
            if( Input.GetKeyDown( KeyCode.C ) ) {
                ToggleConsole();
            }
            if( Input.GetKeyDown( KeyCode.P ) ) {
                TogglePerformance();
            }
        }

        checkTrigger();

        if ( MainPanel ) {
            // Moves a fraction of the remaining distance each frame; at 60 fps the factor is about
            // 0.083, so the panel moves fast at first and slows near its target.
            MainPanel.localPosition = Vector3.Lerp( MainPanel.localPosition, new Vector3( 0, initialUp + transition, 0 ), ( Time.deltaTime * 5f ) );
        }
    }


    private void checkTrigger() {
        // If no corner tap lands within timeExpire seconds of the last one, the tap count drops
        // back to zero.
        timer -= Time.deltaTime;
        if( timer < 0 ) {
            touchCount = 0;
        }

        if( Input.GetMouseButtonDown( 0 ) ) {
            // The corner region is the top-right triggerWidth by triggerHeight pixels, since mouse
            // y grows upward from the bottom.
            bool detectInit = ( Input.mousePosition.x > Screen.width - triggerWidth && Input.mousePosition.y > Screen.height - triggerHeight );
            // Zero means no swipe has started; the press height is kept for corner taps, or for
            // any press while open, so the panel can be swiped shut from anywhere.
            initialMousePosition = (( detectInit || show ) ? Input.mousePosition.y : 0);

            if( detectInit ) {
                touchCount += 1;
                timer = timeExpire;
            }
        }

        // Opening needs at least four timely corner taps and then a downward drag of more than
        // swipeDistance, e.g. press at y 1000 and drag below 950 with the default 50.
        if( touchCount > 3 && initialMousePosition != 0 && !show ) {
            if ( Input.GetMouseButton(0) && Input.mousePosition.y - initialMousePosition < -swipeDistance ) {
                show = true;
                touchCount = 0;
            }
        }

        if( show ) {
            if ( Input.GetMouseButton(0) && Input.mousePosition.y - initialMousePosition > swipeDistance ) {
                show = false;
                touchCount = 0;
            }
        }

        // Target offset for Update's easing: zero shows the panel, and its height hides it.
        transition = show ? 0 : MainPanel.rect.height;
    }

    public void TogglePerformance() {
        // Each tool toggle also closes the panel.
        show = false;
        PerformanceLogger.Instance().Toggle();
    }

    /// <summary>
    /// The CoreAPI doesn't really like virtual dressing,
    /// so we handle it on a per-instance basis.
    /// </summary>
    public void ToggleDressing() {
        show = false;
        VirtualDressingDebugUI.Instance().toggle();
    }

    /// <summary>
    /// This is just some trickery to
    /// let us call this method from the debug panel.
    /// </summary>
    public void ToggleConsole() {
        show = false;
        Console.Instance().Toggle();
    }

    /// <summary>
    /// This is just some trickery to
    /// let us call this method from the debug panel.
    /// </summary>
    public void ToggleVersion() {
        show = false;
        VersioningDisplayController.Instance.Toggle();
    }
}

using UnityEngine;


public class WebController : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        // Needs an active object named WebBrowserObject that carries a StandardWebBrowser.
        GameObject.Find("WebBrowserObject").GetComponent<StandardWebBrowser>().Load("https://www.google.com/");
    }

    // Update is called once per frame
    void Update()
    {

    }
}

using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class TransitionController : MonoBehaviour
{
    public Vector2 size = new Vector2(100, 100);
    public RawImage MainImage;
    private bool ss;
    private Texture2D tex;
    // Start is called before the first frame update
    void Start()
    {
        // Kept across scene loads, so the OnModUnload listener added below stays registered.
        DontDestroyOnLoad(gameObject);
        ModManager.Instance.OnModUnload.AddListener(OnModUnload);
    }

    void Update()
    {
        if (Input.GetKeyDown(KeyCode.L))
        {
            StartCoroutine(ScreenShot());
        }
    }
    void OnModUnload()
    {
        ss = true;
    }
    IEnumerator ScreenShot()
    {
        // The screen is readable only once the frame is drawn.
        yield return new WaitForEndOfFrame();
        // Copies the full screen into a new RGB texture without mipmaps, in place of the previous
        // one; Apply uploads the pixels before the RawImage shows them.
        if (tex != null) Destroy(tex);
        tex = new Texture2D((int)GetRect().width, (int)GetRect().height, TextureFormat.RGB24, false);
        tex.ReadPixels(GetRect(), 0, 0);
        tex.Apply();
        MainImage.texture = tex;
    }
    public Rect GetRect()
    {
        return new Rect(0f, 0f, Screen.width, Screen.height);
    }
}

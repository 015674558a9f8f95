using UnityEngine;
using UnityEngine.UI;

public class TransitionController : MonoBehaviour
{
    public Vector2 size = new Vector2(100, 100);
    public RawImage MainImage;
    private bool ss;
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
            ScreenShot();
        }
    }
    void OnModUnload()
    {
        ss = true;
    }
    void ScreenShot()
    {
        // Copies the full screen into a new RGB texture without mipmaps; Apply uploads the pixels
        // before the RawImage shows them.
        var tex = new Texture2D((int)GetRect().width, (int)GetRect().height, TextureFormat.RGB24, false);
        tex.ReadPixels(GetRect(), 0, 0);
        tex.Apply();
        MainImage.texture = tex;
    }
    public Rect GetRect()
    {
        return new Rect(0f, 0f, Screen.width, Screen.height);
    }
}

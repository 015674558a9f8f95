/*
 * Hosts an in-scene web browser panel with back, forward, refresh and close buttons,
 * drag-to-scroll input, spinning loading indicators and a QR code of the current page address.
 * Start waits frame by frame for a child IBrowser, then wires its navigation event and the
 * buttons, configures the QR encoder, and opens URL if one was already set. Each navigation change
 * updates the button states and the loading indicator, and feeds the page address into QRData. The
 * encoder reports its result back through OnQREncodeFinished.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using ZXing;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.SceneManagement;
using LorbeRel;
using LorbeRel.UI;
using UnityEngine.Events;
using System.Xml.Serialization;


[Serializable]
public class WebbrowserOptions
{
    public string Home;
    public bool AbleToSearch;
    public string Search;
    public long BackgroundId;
}

public class StandardWebBrowser : UIAssetModelController
{
    
    public RawImage QRCodeImage;
    public Image QRLoadingImage;
    public QRCodeEncodeController QREncoder;
    public GameObject Qrcodeobject;
    public GameObject WebBrowser;
    
    public RawImage BrowserBackground;
    [SerializeField]
    public IBrowser MainBrowser;

    public WebBrowserGUI MainBrowserGUI;
    public WebKeyboard Keyboard;

    public GameObject Back; //the button to go back the search
    public GameObject Next; //the button to go to the next search
    public GameObject Refresh;
    public  GameObject loading;
    public GameObject LoadingText;
    
    public GameObject canvas;
    
    public Button CloseButton;

    /// <summary>
    /// Gets or sets the URL
    /// </summary>
    /// <value>
    /// The URL
    /// </value>
    public string URL
    {
        get { return _url; }
        set
        {
            _url = value;

            // Before Start has found the browser, only the address is stored and Start opens it
            // later, so Load may be called early.
            if (MainBrowser != null)
            {
                Startweb();
            }
        }
    }
    private string _url = "";

    

    /// <summary>
    /// Gets or sets the QR data.
    /// </summary>
    /// <value>
    /// The QR data.
    /// </value>
    public string QRData
    {
        set
        {
            // Setting the same value again does nothing. Non-empty data with an encoder starts an
            // encode whose texture arrives in OnQREncodeFinished; empty or null data clears the
            // shown image instead.
            if (_QRData != value)
            {
                _QRData = value;

                if (!string.IsNullOrEmpty(_QRData))
                {
                    if (QREncoder)
                    {
                        QREncoder.Encode2(_QRData);

                        return;
                    }
                }
                else if (QRCodeImage)
                {
                    QRCodeImage.texture = null;
                }
            }
        }
    }

    private string _QRData;

    /// <summary>
    /// Ons the qr encode finished.
    /// </summary>
    /// <param name='tex'>
    /// Tex.
    /// </param>
    private void OnQREncodeFinished(Texture2D tex)
    {
        if (!QRCodeImage)
        {
            return;
        }

        // A null texture counts as a failed encode: the image is hidden and the loading spinner
        // fades back in over one second.
        if (tex)
        {
            QRCodeImage.enabled = true;
            QRCodeImage.texture = tex;

            if (QRLoadingImage)
                QRLoadingImage.CrossFadeAlpha(0f, 1f, false);
        }
        else
        {
            QRCodeImage.enabled = false;
            QRCodeImage.texture = null;

            if (QRLoadingImage)
            {
                QRLoadingImage.CrossFadeAlpha(1f, 1f, false);
            }
        }
    }

    void Update()
    {
        if (MainBrowser != null && MainBrowser.IsLoaded )
        {
            if (Input.GetMouseButtonDown(0))
                previous = Input.mousePosition.y;

            if (Input.GetMouseButton(0))
            {
                current = Input.mousePosition.y;
                // Vertical drag distance since the last frame. Pressing at y 500 and moving to 480
                // gives 20, which is passed to the browser as scrolling with factor 1.3.
                var deltay = previous - current;
                previous = current;

                if (deltay != 0)
                {
                    MainBrowser.FeedScrolling(new Vector2(0, deltay), 1.3f);
                }

            }
            
        }
        
        if (QRLoadingImage)
        {
            // Turns the spinner by -360 degrees times the frame time, which is one full turn per
            // second.
            QRLoadingImage.transform.rotation *= Quaternion.Euler(new Vector3(0, 0, -360 * Time.deltaTime));
        }
        
        if (MainBrowser != null && MainBrowser.IsLoadingRaw)
        {
            loading.GetComponent<Image>().transform.rotation *= Quaternion.Euler(new Vector3(0, 0, -360 * Time.deltaTime));
        }

    }
    private float current;
    private float previous;

/// <summary>
/// Start this instance.
/// </summary>
    IEnumerator Start()
    {

        
        canvas.SetActive(true);
        
        Keyboard.GetComponent<MeshRenderer>().enabled = false;
        
        // Polls once per frame until an IBrowser appears among the children; all the code after
        // this loop relies on MainBrowser being set.
        while (MainBrowser == null)
        {
            MainBrowser = GetComponentInChildren<IBrowser>();

            if (MainBrowser == null)
            {
                yield return null;
            }
        }

        // Assigned in the same frame as MainBrowser, so once the URL setter sees a browser,
        // Startweb can use this GUI.
        MainBrowserGUI = GetComponentInChildren<WebBrowserGUI>();


        MainBrowser.onNavStateChange += WebBrowserNavChanged;

        var MainBrowserGUITemp = GetComponentInChildren<WebBrowser>();
        
        
        
        
        MainBrowser.load();
        MainBrowser.DisableHighlight ();
        
        
        if (QREncoder)
        {
            QREncoder.onQREncodeFinished += OnQREncodeFinished;
            
            QREncoder.e_EmbedLogoRatio = 0.15f;
            QREncoder.RemoveBorderRatio = 0.5f;
            
            QREncoder.StartColor = new Color32(0, 0, 0, 255);
            QREncoder.EndColor = new Color32(0, 0, 0, 255);

            // Keeps the code size between 128 and 1024; for example, 2048 becomes 1024.
            QREncoder.e_QRCodeSize = Mathf.Clamp(QREncoder.e_QRCodeSize, 128, 1024);
        }

        if (QRCodeImage)
        {
            QRCodeImage.texture = null;
        }

        if (QRLoadingImage)
        {
            // Starts invisible and fades in over one second while no QR texture exists yet.
            QRLoadingImage.canvasRenderer.SetAlpha(0f);
            QRLoadingImage.CrossFadeAlpha(1f, 1f, false);
        }

        // Opens an address that Load stored before the browser was found.
        if (!URL.IsNullOrEmpty())
        {
            Startweb();
        }

        if (CloseButton)
        {
            CloseButton.onClick.AddListener(CloseButtonClicked);
        }
        Refresh.GetComponent<Button>().onClick.AddListener(() => { MainBrowser.Reload(false); });
        Next.GetComponent<Button>().onClick.AddListener(() => { MainBrowser.GoForward(); });
        Back.GetComponent<Button>().onClick.AddListener(() => { MainBrowser.GoBack(); });
    }

    void CloseButtonClicked()
    {
        // Destroys the whole panel object, not only the button.
        GameObject.Destroy(gameObject);
    }

/// <summary>
/// Webs the browser nav changed.
/// </summary>
    void WebBrowserNavChanged()
    {
        Back.GetComponent<Button>().interactable = MainBrowser.CanGoBack;
        Next.GetComponent<Button>().interactable = MainBrowser.CanGoForward;
        
        // When loading has finished, the indicator fades out over one second and Stop is called;
        // otherwise the indicator fades back in.
        if (MainBrowser.IsLoaded)
        {
            LoadingText.GetComponent<CanvasGroup>().alpha = 0;
            loading.GetComponent<Image>().CrossFadeAlpha(0f, 1f, false);
            MainBrowser.Stop();
        }
        else
        {
            LoadingText.GetComponent<CanvasGroup>().alpha = 1;
            loading.GetComponent<Image>().CrossFadeAlpha(1f, 1f, false);
        }

        MainBrowser.load();
        MainBrowser.DisableHighlight ();

        // Keeps the QR code matched to the current page; the setter ignores repeats, so only a
        // changed address is encoded again.
        QRData = MainBrowser.Url;
    }


    public void Load(string url)
    {
        URL = url;
    }

    // ---------------------------------------------------------
    // STARTWEB
    // ----------------------
    private void Startweb()
    {
        // A lack of connectivity is only logged; the page is still requested.
        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            Debug.Log("NO Internet");
        }

        WebBrowser.SetActive(true);
        // Looks up the keyboard by its scene object name on every call, replacing the serialized
        // reference.
        Keyboard = GameObject.Find("Keyboard").GetComponent<WebKeyboard>();
        
        LoadingText.GetComponent<CanvasGroup>().alpha = 0;

        MainBrowserGUI.Url = URL;
    }
}

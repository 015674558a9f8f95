// Stands in for the QR code asset's encoder component (QRCodeEncodeController, built on ZXing). Encode2
// hands the text on to ZXing.Net's QR writer and paints the code into a square texture of e_QRCodeSize:
// dark modules shade from StartColor (top) to EndColor (bottom), light ones are white, and RemoveBorderRatio
// trims that part of the quiet zone around the code. onQREncodeFinished gets the texture, or null when the
// text cannot be encoded.
using System.Collections.Generic;
using UnityEngine;
using ZXing;
using ZXing.QrCode;

public class QRCodeEncodeController : MonoBehaviour
{
    public delegate void QREncodeFinished(Texture2D tex);
    public event QREncodeFinished onQREncodeFinished;

    /// <summary>Width and height of the texture, in pixels.</summary>
    public int e_QRCodeSize = 512;
    /// <summary>Part of the code's width left for a logo in its middle (no logo is set here).</summary>
    public float e_EmbedLogoRatio = 0.2f;
    /// <summary>Part of the standard quiet zone (4 modules) that is left out around the code.</summary>
    public float RemoveBorderRatio = 0f;
    public Color32 StartColor = new Color32(0, 0, 0, 255);
    public Color32 EndColor = new Color32(0, 0, 0, 255);

    public void Encode2(string valueStr)
    {
        Texture2D texture = null;
        if (!string.IsNullOrEmpty(valueStr))
        {
            try
            {
                int size = Mathf.Max(e_QRCodeSize, 21);
                var hints = new Dictionary<EncodeHintType, object>
                {
                    { EncodeHintType.CHARACTER_SET, "UTF-8" },
                    { EncodeHintType.MARGIN, Mathf.RoundToInt(4 * (1 - Mathf.Clamp01(RemoveBorderRatio))) }
                };
                var matrix = new QRCodeWriter().encode(valueStr, BarcodeFormat.QR_CODE, size, size, hints);
                var pixels = new Color32[matrix.Width * matrix.Height];
                var white = new Color32(255, 255, 255, 255);
                for (int row = 0; row < matrix.Height; row++)
                {
                    var dark = Color32.Lerp(StartColor, EndColor, matrix.Height > 1 ? (float)row / (matrix.Height - 1) : 0f);
                    // Texture rows go upward from the bottom; the matrix's row 0 is its top.
                    int y = matrix.Height - 1 - row;
                    for (int x = 0; x < matrix.Width; x++)
                        pixels[y * matrix.Width + x] = matrix[x, row] ? dark : white;
                }
                texture = new Texture2D(matrix.Width, matrix.Height, TextureFormat.RGBA32, false);
                texture.SetPixels32(pixels);
                texture.Apply();
            }
            catch (WriterException e)
            {
                Debug.LogWarning("QR encoding failed: " + e.Message);
            }
        }
        if (onQREncodeFinished != null)
            onQREncodeFinished(texture);
    }
}

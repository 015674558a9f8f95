namespace LorbeRel
{
    /// <summary>
    /// Settings for IQRTool.Encode: the kind of code and the texture size in pixels.
    /// </summary>
    public class QREncoderOption
    {
        public CodeMode Mode = CodeMode.QR_CODE;
        public int Width = 256;
        public int Height = 256;
        public int Margin = 1;
    }
}

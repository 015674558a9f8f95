/// <summary>
/// The file format a screenshot is saved in.
/// </summary>
public enum ImageOutputFormat
{
    PNG,
    JPG
}

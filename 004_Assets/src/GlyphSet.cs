/// <summary>
/// Names three glyph set choices: Minimal, ASCII and Dynamic.
/// </summary>
public enum GlyphSet
{
    Minimal,
    ASCII,
    Dynamic
}

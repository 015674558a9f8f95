/// <summary>
/// Names the offset corner styles Square, Round and Mitter.
/// </summary>
internal enum OffsetType
{
    Square,
    Round,
    Mitter
}

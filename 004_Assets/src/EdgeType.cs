/// <summary>
/// Names the edge kinds None, Sharp and Smooth in one enumeration.
/// </summary>
public enum EdgeType
{
    None,
    Sharp,
    Smooth
}

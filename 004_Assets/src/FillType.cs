/// <summary>
/// Names five fill kinds: None, and Front or Back, each plain or smoothed.
/// </summary>
public enum FillType
{
    None,
    Front,
    Back,
    FrontSmoothed,
    BackSmoothed
}

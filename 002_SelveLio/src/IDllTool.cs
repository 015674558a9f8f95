/// <summary>
/// Marks a plug-in tool that MagicMirrorManager.Awake starts by calling its public static,
/// parameterless InitInstance().
/// </summary>
public interface IDllTool
{
}

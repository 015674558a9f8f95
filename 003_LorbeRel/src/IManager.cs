namespace LorbeRel
{
    /// <summary>
    /// Marks the interface a ManagerBehaviour&lt;T, I&gt; hands its instance out as.
    /// </summary>
    public interface IManager
    {
    }
}

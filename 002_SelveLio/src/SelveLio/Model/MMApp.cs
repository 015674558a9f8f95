namespace SelveLio.Model
{
    /// <summary>
    /// An app of an event (MMEvent.Apps).
    /// </summary>
    public class MMApp : MMModel
    {
    }
}

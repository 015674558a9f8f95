/*
 * Declares SMS sharing settings: an on/off flag, a type string and content text.
 */
namespace LorbeRel.Model
{
    public interface ISMSSharingOption
    {
        bool Enabled { get; set; }
        string Type { get; set; }
        string Content { get; set; }
    }
}

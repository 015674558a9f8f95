/*
 * Declares Facebook sharing settings: an on/off flag, message text, and album name and location.
 */
namespace LorbeRel.Model
{
    public interface IFacebookSharingOption
    {
        bool Enabled { get; set; }
        string Message { get; set; }
        string AlbumName { get; set; }
        string AlbumLocation { get; set; }
    }
}

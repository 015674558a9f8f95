/*
 * Commands for SendCommand, sent with command data or a string parameter.
 */
namespace LorbeRel
{
	public enum MMCommand
    {
		SendEmail,
		SendFacebook,
		SendUserLog,
		Print,
		UploadMedia,
		GetDownloadURL,
		ApplicationSwitched
    }
}

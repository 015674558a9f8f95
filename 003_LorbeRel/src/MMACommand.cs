/*
 * Commands for SendMMACommand, covering face features, users, media, sharing, printing and
 * connectivity.
 */
namespace LorbeRel
{
	public enum MMACommand
    {
        MCSGetAllFaceFeatures,
		ChooseBestMatchingActionSets,
		RenewUser,
		ClearAllMediaFiles,
		CheckInternetConnection,
		ShareToEmail,
		StartFacebook,
		ShareToFacebook,
		GetImageUrl,
		PrintPhoto
    }
}

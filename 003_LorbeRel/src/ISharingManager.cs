/*
 * Shares user media by upload, by email to one or many addresses, by Facebook with optional
 * sharing options, or by SMS, and fetches an image URL. Results arrive through the exposed events
 * for success, failure, time-out, image success and a processed GIF.
 */
using System;
using System.Collections.Generic;

using LorbeRel.Model;

namespace LorbeRel
{
	public interface ISharingManager
	{
		SharingEvent SharingSucceed { get; }
		SharingEvent SharingFailed { get; }
		SharingEvent SharingTimeOut { get; }
		SharingEvent SharingImageSucceed { get; }
		MediaProcessed GifProcessed { get; }

		void UploadMedia(String mediaPath);
		void SendEmail(String emailAddress);
		void SendEmail(String emailAddress, String sessionId);
		void SendEmail(List<String> emailAddress, String sessionId);
		void SendFacebook(String username, String password);
		void SendFacebook(String username, String password, IFacebookSharingOption option);
		void SendSMS(String to, String sessionId);
		void GetImageUrl();
	}
}

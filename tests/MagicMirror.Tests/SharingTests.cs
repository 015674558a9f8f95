using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using LorbeRel;
using LorbeRel.Database;
using LorbeRel.Model;
using Newtonsoft.Json.Linq;
using Xunit;

namespace MagicMirror.Tests
{
    // Waits for an answer run frames of no simulated time (Until(..., 0)): the resend and re-upload
    // workers (due 30 s after SharingManager starts, then every 10 s) run only where a test lets the
    // time pass, so none sends a row a second time while its first answer is on the way.
    public class SharingTests
    {
        // The visitor's photo is uploaded and the session's usage log stored and sent; then e-mail and
        // SMS each reach the portal's outbox once, also with the resend workers running while they are
        // on their way, and the QR code's URL is the photo's.
        private static string ShareSession(KioskStore kiosk, bool privacy = false)
        {
            string photo = kiosk.WriteMedia("IMG_" + Guid.NewGuid().ToString("N") + ".png");
            LorbeRel.MagicMirror.Main.MediaManager.AddPhoto(photo);
            kiosk.Media.RemovePrivacy = privacy;
            SharingManager.Instance.UploadMedia(photo);
            LorbeRel.MagicMirror.Main.LogUsage();
            string session = LorbeRel.MagicMirror.Main.MainUser.SessionId;
            Assert.True(KioskStore.Until(() => SharingManager.Instance.IsMediaUploaded(session) && ServerLogManager.Instance.UserUsageLogIsCreated(session), 0));
            return photo;
        }

        [Fact]
        public void EmailAndSmsReachTheOutboxOnceAndTheQrCodeGivesThePhoto()
        {
            using (var kiosk = new KioskStore())
            {
                string photo = ShareSession(kiosk);
                string session = LorbeRel.MagicMirror.Main.MainUser.SessionId;
                var succeeded = new List<string>();
                string url = null;
                SharingManager.Instance.SharingSucceed.AddListener(succeeded.Add);
                SharingManager.Instance.SharingImageSucceed.AddListener(u => url = u);

                // The resend workers (due 30 s after SharingManager started) run in the frame after the sends.
                KioskStore.Pass(29.75f);
                SharingManager.Instance.SendEmails(new List<string> { "visitor@example.com" }, session);
                SharingManager.Instance.SendSMS("+15550100", session);
                KioskStore.Pass(0.25f);
                SharingManager.Instance.GetImageUrl();
                Assert.True(KioskStore.Until(() => succeeded.Count >= 2 && url != null, 0));
                KioskStore.Settle();

                Assert.Equal(2, succeeded.Count);
                var outbox = kiosk.Portal.Outbox;
                Assert.Equal(new[] { "Email visitor@example.com", "SMS +15550100" }, outbox.Select(m => m.Type + " " + m.To).OrderBy(m => m));
                Assert.All(outbox, m => Assert.Equal(session, m.SessionId));
                Assert.Equal("http://portal.example/media/" + Path.GetFileName(photo), url);
                Assert.Equal(File.ReadAllBytes(photo), new WebClient().DownloadData(url));
                Assert.True(DatabaseManager.Instance.GetEmailSendLog(session, "visitor@example.com").IsSync);
                Assert.True(DatabaseManager.Instance.GetSMSSendLog(session, "+15550100").IsSync);
            }
        }

        // Facebook goes to the launcher through the pipe; the launcher's login answer comes back as
        // a sharing event.
        [Fact]
        public void FacebookGoesThroughThePipeAndTheLoginAnswerComesBack()
        {
            using (var launcher = new LauncherPipes())
            {
                try
                {
                    string failed = null;
                    SharingManager.Instance.SharingFailed.AddListener(m => failed = m);
                    SharingManager.Instance.SendFacebook("visitor", "secret", new MMSharingOption { Message = "My photo", AlbumName = "Mirror" });

                    string line = launcher.Received();
                    Assert.StartsWith("SendFacebook:", line);
                    var data = JObject.Parse(line.Substring("SendFacebook:".Length));
                    Assert.Equal("visitor", (string)data["Username"]);
                    Assert.Equal("My photo", (string)data["Message"]);
                    Assert.Equal("Mirror", (string)data["AlbumName"]);
                    launcher.Send(() => failed != null, "DorvaRoEvent:OnLoginFailed:{\"ErrorMessage\":\"Wrong password\"}");
                    Assert.Equal("Wrong password", failed);
                }
                finally
                {
                    KioskStore.ClearSingletons();
                }
            }
        }

        // While the portal is down the e-mail waits in the send queue ("will be sent later"); the
        // resend worker sends it when the portal is back.
        [Fact]
        public void EmailWaitsInTheQueueWhileThePortalIsDownAndTheWorkerSendsIt()
        {
            using (var kiosk = new KioskStore())
            {
                ShareSession(kiosk);
                string session = LorbeRel.MagicMirror.Main.MainUser.SessionId;
                string timeOut = null;
                SharingManager.Instance.SharingTimeOut.AddListener(m => timeOut = m);
                kiosk.Portal.Unavailable = true;

                SharingManager.Instance.SendEmail("visitor@example.com", session);
                Assert.True(KioskStore.Until(() => timeOut != null, 0));
                Assert.Equal("Email will be sent later", timeOut);
                Assert.False(DatabaseManager.Instance.GetEmailSendLog(session, "visitor@example.com").IsSync);

                kiosk.Portal.Unavailable = false;
                KioskStore.NextSecond();
                KioskStore.Pass(31);
                Assert.True(KioskStore.Until(() => DatabaseManager.Instance.GetEmailSendLog(session, "visitor@example.com").IsSync, 0));
                Assert.Equal("visitor@example.com", kiosk.Portal.Outbox.Single().To);
            }
        }

        // The resend worker counts the portal's HTTP errors (here 404: a session the portal never got)
        // and gives a row up with "HTTP Error" at EMAIL_MAX_ERROR.
        [Fact]
        public void ResendCountsHttpErrorsUpToTheLimit()
        {
            using (var kiosk = new KioskStore())
            {
                Assert.NotNull(SharingManager.Instance);
                string session = Guid.NewGuid().ToString();
                DatabaseManager.Instance.AddUsageLog(new UserUsageLog { CustomerIdentifier = session, IsCreated = true, IsSync = true });
                var row = DatabaseManager.Instance.AddEmailSendLog(session, "visitor@example.com");
                row.ErrorCount = SharingManager.EMAIL_MAX_ERROR - 2;
                DatabaseManager.Instance.UpdateEmailSendLog(row);

                KioskStore.Pass(31);
                Assert.True(KioskStore.Until(() => DatabaseManager.Instance.GetEmailSendLog(session, "visitor@example.com").ErrorCount == SharingManager.EMAIL_MAX_ERROR - 1, 0));
                KioskStore.NextSecond();
                KioskStore.Pass(11);
                Assert.True(KioskStore.Until(() => DatabaseManager.Instance.GetEmailSendLog(session, "visitor@example.com").ErrorCount == SharingManager.EMAIL_MAX_ERROR, 0));
                KioskStore.Pass(130);
                KioskStore.Settle();

                row = DatabaseManager.Instance.GetEmailSendLog(session, "visitor@example.com");
                Assert.Equal(SharingManager.EMAIL_MAX_ERROR, row.ErrorCount);
                Assert.Equal("HTTP Error", row.Status);
                Assert.False(row.IsSync);
                Assert.Empty(kiosk.Portal.Outbox);
            }
        }

        // A private photo whose upload failed is kept (not deleted by the clean-up worker) until the
        // re-upload worker has uploaded it; then it is deleted, and a later private file closed as
        // InvalidFile is deleted by the clean-up worker, also after one whose file was removed by hand.
        [Fact]
        public void PrivateMediaIsDeletedOnlyAfterItWasUploaded()
        {
            using (var kiosk = new KioskStore())
            {
                kiosk.Portal.Unavailable = true;
                string photo = kiosk.WriteMedia("IMG_private.png");
                string session = LorbeRel.MagicMirror.Main.MainUser.SessionId;
                SharingManager.Instance.UploadMedia(session, photo, true);
                Assert.True(KioskStore.Until(() => DatabaseManager.Instance.GetMediaUpload(photo).LastSyncDateTime != default(DateTime), 0));
                var row = DatabaseManager.Instance.GetMediaUpload(photo);
                row.LastSyncDateTime = DateTime.Now.AddMinutes(-10);
                DatabaseManager.Instance.UpdateMediaUpload(row);

                KioskStore.Pass(31);
                KioskStore.Settle();
                Assert.True(File.Exists(photo));

                kiosk.Portal.Unavailable = false;
                KioskStore.Pass(11);
                Assert.True(KioskStore.Until(() => DatabaseManager.Instance.GetMediaUpload(photo).IsSync, 0));
                Assert.False(File.Exists(photo));
                Assert.Equal("IMG_private.png", (string)kiosk.Portal.Received("UploadImageVideo").Single()["Name"]);

                string gone = Path.Combine(kiosk.DataPath, "IMG_gone.png"), empty = Path.Combine(kiosk.DataPath, "IMG_empty.png");
                foreach (string path in new[] { gone, empty })
                {
                    File.WriteAllBytes(path, new byte[0]);
                    SharingManager.Instance.UploadMedia(session, path, true);
                    Assert.Equal("InvalidFile", DatabaseManager.Instance.GetMediaUpload(path).Status);
                    row = DatabaseManager.Instance.GetMediaUpload(path);
                    row.LastSyncDateTime = DateTime.Now.AddMinutes(-10);
                    DatabaseManager.Instance.UpdateMediaUpload(row);
                }
                File.Delete(gone);
                KioskStore.Pass(61);
                Assert.False(File.Exists(empty));
            }
        }
    }
}

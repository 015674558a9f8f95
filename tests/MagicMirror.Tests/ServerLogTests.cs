using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using LorbeRel;
using LorbeRel.Database;
using Newtonsoft.Json.Linq;
using RabbitMQ.Client;
using Xunit;

namespace MagicMirror.Tests
{
    // Waits for an answer run frames of no simulated time (Until(..., 0)): the re-upload workers (due
    // 30 s after ServerLogManager starts, then every 10 s) run only where a test lets the time pass.
    public class ServerLogTests
    {
        private static bool IsFree(int port)
        {
            try
            {
                var probe = new TcpListener(IPAddress.Loopback, port);
                probe.Start();
                probe.Stop();
                return true;
            }
            catch (SocketException)
            {
                return false;
            }
        }

        // A media's play: the start and end go into EventPlayTrack and MMLog, the end goes to the
        // portal's CreateMediaPlayLog and the row is marked synced.
        [Fact]
        public void PlayLogReachesTheTableAndThePortal()
        {
            using (var kiosk = new KioskStore())
            {
                string session = Guid.NewGuid().ToString();
                DateTime start = DateTime.Now.AddSeconds(-30), end = DateTime.Now;
                ServerLogManager.Instance.UpdateEventStartPlayLog(kiosk.Media.Id, session, start);
                ServerLogManager.Instance.UpdateEventEndPlayLog(kiosk.Media.Id, session, end);

                Assert.True(KioskStore.Until(() => DatabaseManager.Instance.GetEventPlayLog(kiosk.Media.Id, session).IsSync, 0));
                var sent = kiosk.Portal.Received("CreateMediaPlayLog").Single();
                Assert.Equal(kiosk.Media.Id, (string)sent["MediaId"]);
                Assert.Equal(session, (string)sent["Id"]);
                Assert.Equal(end.ToString("yyyy-MM-dd HH:mm:ss"), sent["EndTime"].Value<DateTime>().ToString("yyyy-MM-dd HH:mm:ss"));
                var mmLog = DatabaseManager.Instance.GetMMLog(session);
                Assert.Equal("MediaPlayLog", mmLog.LogType);
                Assert.NotNull(mmLog.EndTime);
            }
        }

        // A click log made while the portal is down stays unsynced in MMLog; the re-upload worker
        // sends it once the portal is back.
        [Fact]
        public void ClickLogWaitsForThePortalAndGoesUpWithTheReuploadWorker()
        {
            using (var kiosk = new KioskStore())
            {
                kiosk.Portal.Unavailable = true;
                ServerLogManager.Instance.CreateClickLog(MMLog.ActionNames.ShowLayout, "Template: Menu");
                Assert.True(KioskStore.Until(() => kiosk.Portal.Refused.Count == 1, 0));
                KioskStore.Settle();
                Assert.Equal("ClickLog", DatabaseManager.Instance.GetUnuploadMMLogForReupload().LogType);

                kiosk.Portal.Unavailable = false;
                KioskStore.Pass(31);
                Assert.True(KioskStore.Until(() => DatabaseManager.Instance.GetUnuploadMMLogForReupload() == null, 0));
                var sent = kiosk.Portal.Received("CreateMMLog").Single();
                Assert.Equal("Template: Menu", (string)sent["Content"]);
                Assert.Equal("ShowLayout", (string)sent["ActionName"]);
            }
        }

        // The queue is shared (kiosk runs on this machine, earlier runs): this test's message is the
        // one whose data has the given value. Others stay unacknowledged and go back when the channel closes.
        private static JObject Queued(IModel channel, string field, string value)
        {
            JObject body = null;
            Assert.True(KioskStore.Until(() =>
            {
                BasicGetResult message;
                while (body == null && (message = channel.BasicGet("mm-log", false)) != null)
                {
                    var queued = JObject.Parse(Encoding.UTF8.GetString(message.Body.ToArray()));
                    if ((string)queued["data"]?[field] != value)
                        continue;
                    channel.BasicAck(message.DeliveryTag, false);
                    body = queued;
                }
                return body != null;
            }));
            return body;
        }

        // The queue bridge hands a Pulsar click log on to the broker's "mm-log" queue. (A stubs/Portal
        // that a kiosk run keeps on 8081 does the same.)
        [Fact]
        public void PulsarClickLogReachesTheBrokerThroughTheQueueBridge()
        {
            using (var kiosk = new KioskStore(bridgePort: IsFree(8081) ? 8081 : 0))
            using (var connection = new ConnectionFactory { HostName = "localhost" }.CreateConnection())
            using (var channel = connection.CreateModel())
            {
                channel.QueueDeclare("mm-log", true, false, false, null);
                ServerLogManager.Instance.CreatePulsarClickLog(DBModelBase.Categories.DirectLink, "Url: app:Quiz");

                var body = Queued(channel, "MediaId", kiosk.Media.Id);
                Assert.Equal("DirectLink", (string)body["data"]["Category"]);
                Assert.Equal(kiosk.Media.Id, (string)body["data"]["MediaId"]);
                Assert.Equal("Url: app:Quiz", (string)body["data"]["Data"]["Content"]);
            }
        }

        // A Pulsar usage log goes up to the portal once (its row is saved as synced, so the re-upload
        // worker leaves it) and its MMLog reaches the broker's "mm-log" queue.
        [Fact]
        public void PulsarUsageLogIsSavedAsSyncedAndReachesTheBroker()
        {
            using (var kiosk = new KioskStore(bridgePort: IsFree(8081) ? 8081 : 0))
            using (var connection = new ConnectionFactory { HostName = "localhost" }.CreateConnection())
            using (var channel = connection.CreateModel())
            {
                channel.QueueDeclare("mm-log", true, false, false, null);
                var user = new LorbeRel.Model.MMUser();
                ServerLogManager.Instance.CreatePulsarUsageLog(user);

                Assert.Equal("UsageLog", (string)Queued(channel, "SessionId", user.SessionId)["data"]["LogType"]);
                Assert.True(KioskStore.Until(() => ServerLogManager.Instance.UserUsageLogIsCreated(user.SessionId), 0));
                KioskStore.Pass(31);
                KioskStore.Settle();
                Assert.Equal(user.SessionId, (string)kiosk.Portal.Received("CreateUpdateUsageLog").Single()["CustomerIdentifier"]);
            }
        }
    }
}

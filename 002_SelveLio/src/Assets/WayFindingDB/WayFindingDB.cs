/*
 * Stores wayfinding usage records in a local SQLite file and uploads the unsynced ones to a server
 * as JSON. The constructor opens or creates the database under Application.dataPath and sets up
 * the table, so an instance must be built before anything else is called. PushLocalDB2Server reads
 * the rows with isSync = 0 and posts them in one request. It marks them synced only when the
 * reply's Message equals the expected text, so otherwise they stay queued for the next push.
 */
using SQLite4Unity3d;
using Newtonsoft.Json;
using System.Net;
using UnityEngine;
using System.IO;
using System.Collections.Generic;
using UnityEngine.Networking;


namespace Assets.WayFindingDB
{
    partial class WayFindingDB
    {
        /// <summary>
        /// Shared by every method; opened once in the constructor and never closed here.
        /// </summary>
        SQLiteConnection conn;
        string dbName = "SQLiteWayFinding.db";

        public WayFindingDB()
        {
            string filePath = string.Format("{0}/{1}", Application.dataPath, dbName);
            conn = new SQLiteConnection(filePath, SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.Create);
            // Creates the wayFindingUsage table if it is absent, so later queries can assume it
            // exists.
            conn.CreateTable<wayFindingUsage>();
        }

        public void InsertDB(wayFindingUsage usage) 
        {
            conn.Insert(usage);
        }

        /// <summary>
        /// Builds one dictionary per unsynced row with seven keys; isSync itself is not sent to the
        /// server.
        /// </summary>
        private List <Dictionary<string, object>> WayFindingData_NoSynced()
        {
            string Query = "SELECT * FROM wayFindingUsage WHERE isSync = 0";

            SQLiteCommand com = conn.CreateCommand(Query);

            List<Dictionary<string, object>> Parameters = new List<Dictionary<string, object>>();
            foreach (var item in com.ExecuteQuery<wayFindingUsage>())
            {
                Dictionary<string, object> Parameter = new Dictionary<string, object>();
                Parameter.Add("type", item.type);
                Parameter.Add("name", item.name);
                Parameter.Add("createdDateTime", item.createdDateTime);
                Parameter.Add("scheduleId", item.scheduleId);
                Parameter.Add("playlistId", item.playlistId);
                Parameter.Add("mediaId", item.mediaId);
                Parameter.Add("deviceId", item.deviceId);
                Parameters.Add(Parameter);
            }
            return Parameters;
        }

        public void PushLocalDB2Server()
        {
            List<Dictionary<string, object>> wayFindingData = WayFindingData_NoSynced();
            ExceptionVM response = new ExceptionVM();

            // With nothing unsynced, no request is made and no rows change.
            if (wayFindingData.Count > 0)
            {
                using (WebClient wc = new WebClient())
                {
                    string requestURL = "http://portal.kiosk-portal.example/Api/Action/PushWF_UsageLog";
                    wc.Headers[HttpRequestHeader.ContentType] = "application/json";
                    wc.Encoding = System.Text.Encoding.UTF8;
                    string jsonWF = JsonConvert.SerializeObject(wayFindingData);
                    // UploadString blocks until the server replies; a network error throws out of
                    // this method, leaving every row at isSync = 0.
                    string jsonResponse = wc.UploadString(requestURL, "POST", jsonWF.ToString());
                    response = JsonConvert.DeserializeObject<ExceptionVM>(jsonResponse);
                    // Any other reply text leaves the rows unsynced, so they are sent again on the
                    // next call.
                    if (response.Message == "UsageLog received"){
                        try
                        {
                            string query = "UPDATE wayFindingUsage SET isSync = 1 WHERE isSync = 0";
                            SQLiteCommand com = conn.CreateCommand(query);
                            com.ExecuteNonQuery();
                        }
                        catch (System.Exception e)
                        {
                            // If marking fails it is only logged, so the same rows go out again on
                            // the next push.
                            Debug.Log(e.Message);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Removes every row, whether synced or not.
        /// </summary>
        public void DeleteAllData()
        {
            conn.DeleteAll<wayFindingUsage>();
        }

        /// <summary>
        /// Shape of the server's JSON reply; only Message is read.
        /// </summary>
        class ExceptionVM
        {
            public string Message { get; set; }
            public string StackTrace { get; set; }
            public string ExtraInformation { get; set; }
            public string PullFromServer { get; set; }
        }
     }
    
}

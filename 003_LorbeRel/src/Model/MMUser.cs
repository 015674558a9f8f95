/*
 * Holds one visitor's session data. Each instance gets a new GUID. Rewards accumulate, and the
 * latest one is exposed as Reward. Emails form a list whose first entry is exposed as Email.
 * Instances convert implicitly to bool, which is true when the reference is not null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace LorbeRel.Model
{
    public class MMUser
    {
        #region Fields
        private Guid _sessionGuid;
        public string Name;
        public string Contact;
        public List<MMReward> Rewards { get; set; } = new List<MMReward>();
        public List<string> Emails = new List<string>();
        public Dictionary<string, object> CustomData = new Dictionary<string, object>();
        #endregion
        public MMUser()
        {
            _sessionGuid = Guid.NewGuid();
        }

        #region Properties
        public Guid SessionGuid => _sessionGuid;
        public string SessionId => _sessionGuid.ToString();
        public MMReward Reward
        {
            get { return Rewards.LastOrDefault(); }
            // Setting Reward appends rather than replaces, so the getter returns the value just
            // set and earlier rewards remain in Rewards.
            set { Rewards.Add(value); }
        }
        public string Email
        {
            get { return Emails.FirstOrDefault(); }
            set {
                // Setting Email drops every other address. AddEmail instead keeps the existing
                // ones and skips duplicates.
                Emails.Clear();
                Emails.Add(value); 
            }
        }
        public bool Disclaimer1 { get; set; }
        public bool Disclaimer2 { get; set; }
        #endregion
        #region Cast operators
        public static implicit operator bool(MMUser _this)
        {
            // Lets callers write if (user) as a null check.
            return _this != null;
        }
        #endregion
        #region Public methods

        public void AddEmail(string emailAddress)
        {
            try
            {
                if (Emails != null && !Emails.Contains(emailAddress))
                {
                    Emails.Add(emailAddress);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        public void RemoveEmail(string emailAddress)
        {
            try
            {
                // Exceptions are written to the console and swallowed, not rethrown, as in
                // AddEmail.
                if (Emails != null && Emails.Contains(emailAddress))
                {
                    Emails.Remove(emailAddress);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }
        #endregion
    }
}

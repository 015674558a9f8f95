/*
 * Relays five kinds of mobile command notifications from the DorvaRoInterop pipe to C#
 * subscribers. Construction creates one MobileCommandEvent per kind and then registers a matching
 * handler for each with MMPipeControl. When the pipe calls a handler, it logs a tag and invokes
 * the matching event with the string argument unchanged. Consumers reach the events through
 * Instance, whose first read creates the shared object.
 */
using UnityEngine;

namespace LorbeRel {
    public class MobileCommandManager : IMobileCommandManager
    {
        /// <summary>
        /// Shared object returned by Instance; it stays null until Instance is first read or Awake
        /// assigns it.
        /// </summary>
        protected static MobileCommandManager _instance;

        /// <summary>
        /// Each of the five events is created once in the constructor and never replaced, so
        /// subscribers may keep the reference returned by its property.
        /// </summary>
        private MobileCommandEvent _commandSucceed;
        
        private MobileCommandEvent _commandFailed;

        private MobileCommandEvent _commandTakePhoto;

        private MobileCommandEvent _commandThisOrThat;

        private MobileCommandEvent _commandShare;

        public static MobileCommandManager Instance {
            get {
                // Created on first read; later reads return the same object unless _instance is
                // reassigned.
                if(_instance == null) {
                    _instance = new MobileCommandManager();
                }

                return _instance;
            }
        }

        private void Awake() {
            _instance = this;
        }

        /// <summary>
        /// Each construction registers another set of five pipe listeners bound to this object, so
        /// every instance built also receives commands. The first read of Instance triggers this,
        /// and DorvaRoInterop.Instance must be reachable by then.
        /// </summary>
        public MobileCommandManager() {
            _commandSucceed = new MobileCommandEvent();
            _commandFailed = new MobileCommandEvent();
            _commandTakePhoto = new MobileCommandEvent();
            _commandThisOrThat = new MobileCommandEvent();
            _commandShare = new MobileCommandEvent();

            // Handlers are registered only after all five events exist, so a command arriving
            // right after registration never finds a null event.
            DorvaRoInterop.Instance.MMPipeControl.AddMMMobileCommandEventListener(MMMobileCommandEvent.OnCommandSucceeded, OnCommandSucceed);
            DorvaRoInterop.Instance.MMPipeControl.AddMMMobileCommandEventListener(MMMobileCommandEvent.OnCommandFailed, OnCommandFailed);
            DorvaRoInterop.Instance.MMPipeControl.AddMMMobileCommandEventListener(MMMobileCommandEvent.OnCommandTakePhoto, OnCommandTakePhoto);
            DorvaRoInterop.Instance.MMPipeControl.AddMMMobileCommandEventListener(MMMobileCommandEvent.OnCommandThisOrThat, OnCommandThisOrThat);
            DorvaRoInterop.Instance.MMPipeControl.AddMMMobileCommandEventListener(MMMobileCommandEvent.OnCommandShare, OnCommandShare);
        }
        
        /// <summary>
        /// Callers subscribe through these properties; each one exposes the event built in the
        /// constructor.
        /// </summary>
        public MobileCommandEvent CommandSucceed {
            get { return _commandSucceed; }
        }

        public MobileCommandEvent CommandFailed {
            get { return _commandFailed; }
        }

        public MobileCommandEvent CommandTakePhoto {
            get { return _commandTakePhoto; }
        }

        public MobileCommandEvent CommandThisOrThat {
            get { return _commandThisOrThat; }
        }

        public MobileCommandEvent CommandShare {
            get { return _commandShare; }
        }
        
        public void OnCommandSucceed(string args) {
            Debug.Log("OnSucceed");
            // Subscribers receive exactly the string the pipe sent, with no parsing or checking
            // here.
            CommandSucceed.Invoke(args);
        }

        public void OnCommandFailed(string args) {
            Debug.Log("OnFailed");
            // A null args throws at ToString here, so CommandFailed is not invoked for it.
            Debug.Log(args.ToString());
            CommandFailed.Invoke(args);
        }

        public void OnCommandTakePhoto(string args) {
            Debug.Log("OnCommandTakePhoto");
            CommandTakePhoto.Invoke(args);
        }

        public void OnCommandThisOrThat(string args) {
            Debug.Log("OnCommandThisOrThat");
            CommandThisOrThat.Invoke(args);
        }

        public void OnCommandShare(string args) {
            Debug.Log("OnCommandShare");
            // Like the other handlers, this only logs and forwards, and the manager keeps no
            // record of past commands.
            CommandShare.Invoke(args);
        }
    }
}

/*
 * MonoBehaviour singleton: Awake puts this instance in the static field that Instance returns, and
 * Start copies DorvaRoInterop's layout manager, so LayoutManagers is null before Start.
 */
using System;
using UnityEngine;
using LorbeRel.Database.Interface;


namespace LorbeRel.Database.Interface
{
    [Serializable]
    public class MMAssetData : MonoBehaviour
    {
        public string KeyName;
        public KeyData keydata;

        public enum KeyData { None , Auto  }

        public ILayoutManager LayoutManagers;

        static MMAssetData _instance;
        public static MMAssetData Instance
        {
            get
            {
                return _instance;
            }
        }


        private void Awake()
        {
            // When several copies exist, the last one to wake wins.
            _instance = this;
        }

        void Start ()
        {
            LayoutManagers = DorvaRoInterop.Instance.LayoutManager;
        }


    }
}

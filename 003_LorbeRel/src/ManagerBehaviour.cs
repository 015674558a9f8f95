using UnityEngine;

namespace LorbeRel
{
    public abstract class ManagerBehaviour<T, I> : ManagerBehaviour<T> where T : ManagerBehaviour, I where I : IManager
    {
        /// <summary>This way T can implement some interface I and someone can refer to it via <br/>
        /// DorvaRoInterop.Instance.Manager</summary>
        public new static I Instance
        {
            // Creates the concrete T on first use and hands it out through interface I.
            get
            {
                if (_instance == null)
                {
                    _instance = AddNewManager(typeof(T).Name, KeepManagerInAnyScene);
                }
                // Casting through object lets the generic T be returned as I.
                return (I)(object)_instance;
            }
        }
    }
    public abstract class ManagerBehaviour<T> : ManagerBehaviour where T : ManagerBehaviour
    {
        protected static T _instance;

        protected abstract void Awake();
        /// <summary>Singleton pattern that have and singleton instance and auto-create when no <br/>
        /// instance is create before using</summary>
        public static T Instance
        {
            get
            {
                // Unity's overloaded bool check also treats a destroyed manager as missing, so a
                // fresh one is created.
                if (!_instance)
                {
                    _instance = AddNewManager(typeof(T).Name, KeepManagerInAnyScene);
                }
                return _instance;
            }
            protected set
            {
                // A different later instance destroys the existing instance's object and takes
                // its place.
                if (_instance == null)
                {
                    _instance = value;
                }
                else if (_instance != value)
                { // Destroy old instance
                    Destroy(_instance.gameObject);
                    _instance = value;
                }
            }
        }
        /// <summary>
        /// Auto-created managers survive scene loads unless a subclass turns this off.
        /// </summary>
        protected static bool KeepManagerInAnyScene = true;
        /// <summary>Dynamically add a new Manager</summary>
        protected static T AddNewManager(string name, bool donDestroyOnLoad = true)
        {
            GameObject newGameobject = new GameObject(name);
            // Groups auto-created managers under one shared container object.
            newGameobject.transform.SetParent(ManagerContainer.transform);
            if (donDestroyOnLoad)
            {
                DontDestroyOnLoad(newGameobject);
            }
            T newManager = newGameobject.AddComponent<T>();
            newGameobject = null;
            return newManager;
        }

        protected virtual void OnDestroy()
        {
            // Clears the slot only if this object is the registered one, so destroying a duplicate
            // keeps the real instance.
            if (_instance == this)
            {
                _instance = null;
            }
            StopAllCoroutines();
        }
    }
    /// <summary>Create a GameObject that have as child for all auto-added runtime Manager</summary>
    public class ManagerBehaviour : MonoBehaviour
    {
        protected static GameObject ManagerContainer
        {
            get
            {
                // Created lazily once and kept across scene loads, so every auto-added manager
                // shares it.
                if (!_managerContainer)
                {
                    _managerContainer = new GameObject("RuntimeAddedManager");
                    DontDestroyOnLoad(_managerContainer);
                }
                return _managerContainer;
            }
        }
        protected static GameObject _managerContainer;
    }
}

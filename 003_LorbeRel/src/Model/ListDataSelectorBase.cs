/*
 * Holds the currently selected item of a list and announces changes to it through two Unity
 * events. Assigning Data fires OnDataChanging with the old and new values, issues a fresh session
 * GUID, stores the value, then fires OnDataChanged unless the value is null while NotAllowNullData
 * is set. Subclasses supply how list data is loaded and how a selection is made.
 */
using UnityEngine.Events;

namespace LorbeRel.Model
{
    public class OnDataChanged<Model> : UnityEvent<Model> { }
    /// <summary>
    /// Listeners get the old value first, then the new one.
    /// </summary>
    public class OnDataChanging<Model> : UnityEvent<Model, Model> { }

    [System.Serializable]
    public abstract class ListDataSelectorBase<Model> : MMModel where Model : class
    {
        protected Model _data;
        public string SessionId => SessionGuid.ToString();
        /// <summary>
        /// 重設 DataSelector 的狀態
        /// </summary>
        public void ResetSessionId() => SessionGuid = System.Guid.NewGuid();

        public Model Data
        {
            get => _data;
            internal set
            {
                OnDataChanging.Invoke(_data, value);
                // A new session id is issued on every assignment, even when the value is null or
                // equal to the old one.
                ResetSessionId();
                _data = value;
                if (!NotAllowNullData || _data is not null) OnDataChanged.Invoke(_data);
            }
        }
        public OnDataChanged<Model> OnDataChanged = new OnDataChanged<Model>();
        public OnDataChanging<Model> OnDataChanging = new OnDataChanging<Model>();
        /// <summary>
        /// 不允許給值為 null
        /// </summary>
        public bool NotAllowNullData = true;
        public bool AllowSameDataChanging = true;

        protected System.Guid SessionGuid = System.Guid.NewGuid();
        public abstract void UpdateListData(System.Collections.Generic.List<Model> data);
        public abstract void SetSelectedData(Model data);
    }
}

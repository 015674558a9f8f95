/*
 * Two selectors keep a collection of models and track one selected entry, which they publish
 * through the inherited Data property. The keyed variant builds a dictionary from a list with a
 * key function and selects an entry by key, by value or by predicate, always going through
 * SelectedValuePair. The list variant selects by index, wrapping or clamping it. Both write Data
 * only when the selection changes, unless AllowSameDataChanging is set. Their reset methods force
 * a rewrite by first putting the stored selection into a state that the normal assignment path
 * treats as different.
 */
using LorbeRel;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace LorbeRel.Model
{
    [Serializable]
    public class ListDataSelector<key, Model> : ListDataSelectorBase<Model> where Model : class where key : class
    {

        /// <summary>
        /// Kept so that the one-argument UpdateListData can rebuild MainData with the key function
        /// given to the constructor.
        /// </summary>
        protected Func<Model, key> KeyGetting;
        public Dictionary<key, Model> MainData { get; protected set; } = new Dictionary<key, Model>();
        /// <summary>
        /// The default pair (null key and null model) stands for no selection.
        /// </summary>
        KeyValuePair<key, Model> _selectedValuePair;

        public ListDataSelector(Func<Model, key> keyGetting) : this(new List<Model>(), keyGetting)
        {
        }
        /// <summary>
        /// Builds MainData right away but selects nothing.
        /// </summary>
        public ListDataSelector(List<Model> data, Func<Model, key> keyGetting)
        {
            KeyGetting = keyGetting;
            UpdateListData(data, keyGetting);
        }
        public KeyValuePair<key, Model> SelectedValuePair
        {
            set
            {
                // KeyValuePair equality compares both key and model, so re-selecting the same key
                // with a different model still counts as a change.
                if (AllowSameDataChanging || !_selectedValuePair.Equals(value))
                {
                    _selectedValuePair = value;
                    // When no predicate matched, FirstOrDefault yields the default pair, so Data
                    // becomes null.
                    Data = _selectedValuePair.Equals(default(KeyValuePair<key, Model>)) ? default(Model) : _selectedValuePair.Value;

                }
            }

        }


        [SerializeField]
        public key Key
        {
            get
            {
                // Gives null while nothing is selected.
                return !_selectedValuePair.Equals(default(KeyValuePair<key, Model>)) ? _selectedValuePair.Key : default(key);
            }
            set
            {
                // Selects the entry with that key, or clears the selection if the key is absent.
                SetData(value);
            }
        }
        public override void UpdateListData(List<Model> data)
        {
            UpdateListData(data, KeyGetting);
        }
        /// <summary>
        /// Rebuilds MainData without touching the current selection, so the selected pair may still
        /// hold a model that is no longer in MainData until ResetCurrentData runs. The keyGetting
        /// passed here is used only for this rebuild and is not stored. A null list leaves MainData
        /// empty, and a later model with a duplicate key replaces the earlier one.
        /// </summary>
        public void UpdateListData(List<Model> data, Func<Model, key> keyGetting)
        {
            MainData.Clear();
            if (data != null)
            {
                foreach (Model model in data)
                {
                    key keyResult = keyGetting(model);
                    if (MainData.ContainsKey(keyResult))
                        MainData[keyResult] = model;
                    else
                        MainData.Add(keyResult, model);

                }
            }

        }
        public void SetData(key newKey)
        {
            SetData((KeyValuePair<key, Model> valuePair) =>
            {
                return valuePair.Key.Equals(newKey);
            });
        }
        public override void SetSelectedData(Model data)
        {
            SetData((KeyValuePair<key, Model> valuePair) =>
            {
                return valuePair.Value.Equals(data);
            });
        }


        public void SetData(Func<KeyValuePair<key, Model>, bool> func)
        {
            // Takes the first match in dictionary enumeration order. With no match the selection
            // is cleared.
            if (MainData != null)
                SelectedValuePair = MainData.FirstOrDefault(func);
        }
        public Model GetDataByKey(key newKey)
        {
            // Throws KeyNotFoundException for a key that is not in MainData.
            return MainData[newKey];
        }
        /// <summary>
        /// The pair is set to the key without its model first, so the lookup by the same key counts
        /// as a change and Data is re-read from the current MainData (null when the key is gone).
        /// </summary>
        public virtual void ResetCurrentData()
        {
            var currentKey = Key;
            _selectedValuePair = new KeyValuePair<key, Model>(currentKey, default(Model));
            SetData(currentKey);
        }

        public virtual void RemoveCurrentData()
        {
            SelectedValuePair = default(KeyValuePair<key, Model>);
        }
    }

    [Serializable]
    public class ListDataSelector<Model> : ListDataSelectorBase<Model> where Model : class
    {
        public List<Model> MainData { get; protected set; }
        /// <summary>
        /// Cached by UpdateListData, so later changes to the list's length are not seen by Index
        /// until UpdateListData runs again.
        /// </summary>
        public int DataCount { get; private set; }
        [Obsolete] public int CurrentIndex
        {
            get { return Index; }
            set { Index = value; }
        }
        public int Index
        {
            get
            {
                return _index;
            }
            set
            {
                int resultValue;
                // With 5 items, -1 gives (4)%5 = 4 and 5 gives 10%5 = 0. An empty list gives -1.
                if (AllowLooping)
                    resultValue = (DataCount != 0) ? (value + DataCount) % DataCount : -1;
                else
                    resultValue = Mathf.Min(DataCount - 1, Mathf.Max(NotAllowNullData ? 0 : -1, value));
                if (AllowSameDataChanging || _index != resultValue)
                {
                    _index = resultValue;
                    Data = _index >= 0 ? MainData[_index] : default(Model);
                }
            }
        }

        public override void SetSelectedData(Model data)
        {

            // A model that is not in the list leaves the selection unchanged.
            if (MainData != null && MainData.Contains(data))
            {
                Index = MainData.IndexOf(data);
            }
        }

        [Obsolete]
        public Model CurrentData
        {
            get { return Data; }
            set { Data = value; }
        }
        public bool AllowLooping = true;
        [SerializeField]
        protected int _index = -1;
        public ListDataSelector() : this(new List<Model>(), null)
        {
        }
        public ListDataSelector(List<Model> data) : this(data, null)
        {
        }
        public ListDataSelector(List<Model> data, UnityEngine.Events.UnityAction<Model> dataChanged)
        {
            // Only the constructor swaps a null list for an empty one.
            UpdateListData(data ?? new List<Model>());
            if (dataChanged != null)
                OnDataChanged.AddListener(dataChanged);
        }

        public override void UpdateListData(List<Model> data)
        {
            MainData = data;
            DataCount = MainData != null ? MainData.Count : 0;
            // Selects index 0, or -1 when the list is empty, and always refreshes Data.
            Reset();
        }
        public virtual bool Contains(Model data)
        {
            if (MainData != null && MainData.Contains(data))
                return true;
            return false;
        }
        public virtual bool Contains(Func<Model, bool> func)
        {
            if (MainData != null && MainData.FirstOrDefault(func) != null)
                return true;
            return false;
        }
        public virtual bool GotoIndex(Model data)
        {
            if (MainData != null && MainData.IndexOf(data) != -1)
            {
                Index = MainData.IndexOf(data);
                return true;
            }
            return false;
        }
        public virtual bool GotoIndex(Func<Model, bool> func)
        {
            if (MainData != null)
            {
                var data = MainData.FirstOrDefault(func);
                if (data != null)
                {
                    // Selects the first element equal to the match found by the predicate.
                    GotoIndex(data);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Setting _index to a value no assignment gives first makes the following assignment count
        /// as a change, so Data is always refreshed.
        /// </summary>
        public virtual void ResetToIndex(int index)
        {
            _index = int.MinValue;
            Index = index;
        }
        public virtual void ResetCurrentData()
        {
            // Runs the current index through wrapping or clamping again with the current
            // DataCount, then re-reads Data from the list.
            ResetToIndex(Index);
        }
        public virtual void RemoveCurrentData()
        {
            // Sets Data directly, so the clear happens even when nothing was selected, and the
            // list itself is kept.
            _index = -1;
            Data = default(Model);
        }
        public virtual void Reset()
        {
            ResetToIndex(0);
        }
        public static ListDataSelector<Model> operator ++(ListDataSelector<Model> list)
        {
            // Moves the selection on this same instance and returns that instance.
            list.Next();
            return list;
        }
        public static ListDataSelector<Model> operator --(ListDataSelector<Model> list)
        {
            list.Previous();
            return list;
        }
        public virtual void Next()
        {
            // Goes through the Index setter. With 3 items and looping on, index 2 moves to 0. With
            // looping off it stays at 2.
            Index++;
        }
        public virtual void Previous()
        {
            Index--;
        }
        public virtual void Clear()
        {
            // Drops the list reference. After this, looping index assignments give -1 until
            // UpdateListData is called.
            MainData = null;
            DataCount = 0;
            _index = -1;
            Data = default(Model);
        }
    }
}

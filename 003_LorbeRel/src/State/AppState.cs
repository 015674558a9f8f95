/*
 * Defines the app's named screen states and the base behaviour shared by state types. AppState
 * instances come only from Create, which returns the state GetState finds for a name or constructs
 * a new one. The BaseState constructor then passes each new instance to AddStateIntoDic for
 * registration. The static properties create each built-in state once, each with an order value.
 * IsEquals and the operators compare states by name.
 */
using LorbeRel.Tools;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace LorbeRel.State
{
    [Serializable]
    public sealed class AppState : BaseState<AppState>
    {
        private AppState(string name, int order) : base(name, order) { }
        private AppState(string name) : base(name, -1) { }
        /// <summary>
        /// When GetState already finds the name, the order argument has no effect and the existing
        /// instance keeps its original order.
        /// </summary>
        public static AppState Create(string name, int order = -1)
        {
            return GetState(name) ?? new AppState(name, order);
        }

        /// 閒置頁
        public static AppState Idle { get; } = Create("Idle", order: 0);
        /// 開始頁，可以選擇要行為類型，如：拍攝、相簿、列印
        public static AppState Start { get; } = Create("Start", order: 1);
        /// 拍照頁
        public static AppState TakePhoto { get; } = Create("TakePhoto", order: 2);
        /// 預覽頁
        public static AppState PreviewPhoto { get; } = Create("PreviewPhoto", order: 3);
        /// 編輯頁
        public static AppState Editing { get; } = Create("Editing", order: -1);
        /// 分享頁
        public static AppState Sharing { get; } = Create("Sharing", order: 4);
        /// 列印頁
        public static AppState Print { get; } = Create("Print", order: -1);
        /// 感謝頁
        public static AppState ThankYou { get; } = Create("ThankYou", order: 5);
    }

    [Serializable]
    public abstract class BaseState
    {
        /// <summary>
        /// SerializeField lets Unity serialize these protected fields.
        /// </summary>
        [SerializeField] protected string _stateName;
        [SerializeField] protected int _stateOrder;
        [SerializeField] protected int _indexInFlow;

        /// <summary>
        /// 將此 state 加入可用的流程 Dictionary
        /// </summary>
        protected abstract void AddStateIntoDic(BaseState state);
        public string StateName { get { return _stateName; } set { _stateName = value; } }
        public int StateOrder { get { return _stateOrder; } set { _stateOrder = value; } }
        public int IndexInFlow { get { return _indexInFlow; } set { _indexInFlow = value; } }

        public BaseState(string name) : this(name, -1) { }
        public BaseState(string name, int order)
        {
            _stateName = name;
            _stateOrder = order;
            // This runs inside the base constructor, so the subclass implementation executes
            // before the subclass's own constructor body.
            AddStateIntoDic(this);
        }

        public bool IsEquals(BaseState state) => IsEquals(state?.StateName);
        /// <summary>
        /// Both names must be non-empty. The comparison is ordinal and ignores case, so "idle"
        /// matches Idle.
        /// </summary>
        public bool IsEquals(string stateName) => !_stateName.IsNullOrEmpty() && !stateName.IsNullOrEmpty() && _stateName.Equals(stateName, StringComparison.OrdinalIgnoreCase);
        public override string ToString() => $"{GetType().Name}[Name: {_stateName}, Order:{_stateOrder}, Index:{_indexInFlow}]";
        /// <summary>
        /// Unlike IsEquals, this compares names with the case-sensitive string ==, and two null
        /// operands compare equal.
        /// </summary>
        public static bool operator ==(BaseState state1, BaseState state2) => state1?.StateName == state2?.StateName;
        public static bool operator !=(BaseState state1, BaseState state2) => state1?.StateName != state2?.StateName;
        /// <summary>
        /// Uses ReferenceEquals, so the overloaded == operator is not involved in the null test.
        /// </summary>
        public static implicit operator bool(BaseState exists) => !ReferenceEquals(exists, null);
    }
}

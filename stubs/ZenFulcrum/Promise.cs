// Stands in for the promise type that ZenFulcrum Embedded Browser returns from CallFunction.
// Callbacks run on the main thread, when the browser answers in its Update.
using System;
using System.Collections.Generic;

namespace ZenFulcrum.EmbeddedBrowser
{
    public interface IPromise<T>
    {
        IPromise<T> Then(Action<T> onResolved);
    }

    public class Promise<T> : IPromise<T>
    {
        private readonly List<Action<T>> _onResolved = new List<Action<T>>();
        private bool _resolved;
        private T _value;

        public IPromise<T> Then(Action<T> onResolved)
        {
            if (_resolved) onResolved(_value);
            else _onResolved.Add(onResolved);
            return this;
        }

        public void Resolve(T value)
        {
            if (_resolved) return;
            _resolved = true;
            _value = value;
            foreach (var callback in _onResolved) callback(value);
            _onResolved.Clear();
        }
    }
}

using System;
using System.Collections.Generic;

namespace Assets.Script.GlyphProccessing
{
    /// <summary>
    /// Reuses objects: Get hands out a pooled object or a new one, Claim resets an object and keeps
    /// it for the next Get.
    /// </summary>
    public class ObjectPooler<T>
    {
        private readonly Stack<T> mPool = new Stack<T>();
        private readonly Func<T> mCreate;
        private readonly Action<T> mReset;

        public ObjectPooler(Func<T> create, Action<T> reset)
        {
            mCreate = create;
            mReset = reset;
        }

        public T Get()
        {
            return mPool.Count > 0 ? mPool.Pop() : mCreate();
        }

        public void Claim(T item)
        {
            if (mReset != null)
            {
                mReset(item);
            }
            mPool.Push(item);
        }
    }
}

namespace LibTessDotNet
{
    /// <summary>
    /// Untyped pool, so each element type has its own pool of reusable objects.
    /// </summary>
    public interface ITypePool
    {
        /// <summary>
        /// Gets an instance from the pool.
        /// </summary>
        object Get();

        /// <summary>
        /// Returns object to pool.
        /// </summary>
        void Return(object obj);
    }
    /// <summary>
    /// Pooled objects are initialised when taken from the pool and reset when returned.
    /// </summary>
    public interface Pooled<T> where T : class, Pooled<T>, new()
    {
        void Init(IPool pool);

        void Reset(IPool pool);
    }
}

namespace Obbelix.Helpers
{
    /// <summary>
    /// Builds an object in two steps: BuildInternal creates it, BuildFinally completes it; the
    /// last built object stays in Instance.
    /// </summary>
    public abstract class ObjectFactory<T>
    {
        public T Instance { get; private set; }

        public T Build()
        {
            T obj = BuildInternal();
            BuildFinally(obj);
            Instance = obj;
            return obj;
        }

        protected abstract T BuildInternal();

        protected virtual void BuildFinally(T obj)
        {
        }
    }
}

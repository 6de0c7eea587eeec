using Unity;

namespace OblaDor
{
    /// <summary>
    /// Process-wide Unity container created on first access, without locking.
    /// </summary>
    public static class IoC
    {
        private static UnityContainer _container;

        public static UnityContainer UnityContainer { get { return _container ?? (_container = new UnityContainer()); } }

        /// <summary>
        /// Forces the IoC singleton to resolve the specified type which then preloads it into the cache.
        /// </summary>
        /// <typeparam name="T">The type to load into the cache.</typeparam>
        public static void Preload<T>()
        {
            // Only caches anything when T is registered with a singleton-style lifetime.
            UnityContainer.Resolve<T>();
        }

        /// <summary>
        /// Cleanses the IoC singleton.
        /// </summary>
        public static void Reset()
        {
            if (_container != null)
            {
                // After Reset the next access builds a fresh, empty container; instances resolved
                // earlier are not tracked.
                _container.Dispose();
                _container = null;
            }
        }
    }
}

/*
 * Adds an overridable no-op AsyncInitialize to the lifecycle base.
 */
namespace VisualEsse
{
    public class AsyncInitializableBase : AsyncDisposableBase, IAsyncInitializable
    {
        /// <summary>
        /// Dummy function
        /// </summary>
        public virtual void AsyncInitialize()
        {
        }
    }
}

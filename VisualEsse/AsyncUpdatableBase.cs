namespace VisualEsse
{
    public class AsyncUpdatableBase : AsyncInitializableBase, IAsyncUpdatable
    {

        /// <remarks>
        /// Note for implementations of this method: You should not leave enough time between 
        /// synchronization operations (which typically will remain blocked while rendering
        /// occurs in the main system).
        /// </remarks>
        public virtual void AsyncUpdate()
        {

        }
    }
}

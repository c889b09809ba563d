/*
 * Tracks an object's lifecycle state and gives it a Dispose that polls every 10 ms until the state
 * is neither Initializing nor Updating. It then sets Disposing under the object's lock, runs the
 * OnDispose hook and finally marks the object Disposed.
 */
using System;
using System.Threading;

namespace VisualEsse
{
    public class AsyncDisposableBase : IStateObject, IDisposable
    {

        public void Dispose()
        {
            while (true)
            {
                lock (this)
                {
                    if (state != ObjectState.Initializing
                        && state != ObjectState.Updating)
                    {
                        state = ObjectState.Disposing;
                    }
                }

                if (state == ObjectState.Disposing)
                {
                    break;
                }

                Thread.Sleep(10);
            }

            OnDispose();
            state = ObjectState.Disposed;
        }

        /// <summary>
        /// Override point for subclass cleanup; it runs after Dispose has waited out any
        /// Initializing or Updating work.
        /// </summary>
        protected virtual void OnDispose()
        {

        }

        public bool IsDisposed
        {
            get
            {
                return (state == ObjectState.Disposed);
            }
        }

        private ObjectState state;

        public ObjectState State
        {
            get
            {
                return state;
            }
            set
            {
                state = value;
            }
        }
    }
}

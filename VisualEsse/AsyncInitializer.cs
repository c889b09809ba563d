/*
 * Runs initialization and update work for queued objects on one background thread. Initialize and
 * Update check an object's state under its lock, mark it pending, enqueue it and signal an event,
 * and the first call starts the thread. The thread waits for that event or a stop request, then
 * drains the queue. For each object it moves the state to Initializing or Updating, calls the work
 * method outside the lock, then sets Initialized or Updated.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace VisualEsse
{
    public class AsyncInitializer : IDisposable
    {
        ManualResetEvent objectEnqueued = new ManualResetEvent(false);
        /// <summary>
        /// Checked before each drain; once set, the thread returns at its next wake-up and leaves
        /// any queued objects unprocessed.
        /// </summary>
        ManualResetEvent stopRequested = new ManualResetEvent(false);

        Queue<IAsyncInitializable> objects = new Queue<IAsyncInitializable>();

        Thread thread;

        public void Initialize(IAsyncInitializable obj)
        {
            lock (obj)
            {
                if (obj.State != ObjectState.NotInitialized)
                {
                    throw new InvalidOperationException("Object in this state cannot be initialized");
                }
                obj.State = ObjectState.InitializationPending;
            }

            lock (objects)
            {
                objects.Enqueue(obj);
            }

            objectEnqueued.Set();

            // The worker thread is created only on the first enqueue. It is marked background so
            // it does not keep the process alive.
            if (thread == null)
            {
                thread = new Thread(InitializerThread);
                thread.IsBackground = true;
                thread.Start();
            }
        }

        public void Update(IAsyncUpdatable obj)
        {
            lock (obj)
            {
                if (obj.State != ObjectState.Initialized
                    && obj.State != ObjectState.Updated)
                {
                    throw new InvalidOperationException("Object in this state cannot be updated");
                }
                obj.State = ObjectState.UpdatePending;
            }

            lock (objects)
            {
                objects.Enqueue(obj);
            }

            objectEnqueued.Set();

            if (thread == null)
            {
                thread = new Thread(InitializerThread);
                thread.IsBackground = true;
                thread.Start();
            }
        }

        public void Dispose()
        {
            stopRequested.Set();
        }

        void InitializerThread()
        {
            while (true)
            {
                WaitHandle.WaitAny(new WaitHandle[] { objectEnqueued, stopRequested });

                // WaitOne with a zero timeout only tests the stop event without blocking, so a
                // stop wins even when objects were also enqueued.
                if (stopRequested.WaitOne(0, false))
                {
                    return;
                }

                while (true)
                {
                    IAsyncInitializable initObj = null;

                    lock (objects)
                    {
                        if (objects.Count > 0)
                        {
                            initObj = objects.Dequeue();
                        }
                    }

                    if (initObj == null)
                    {
                        break;
                    }

                    // The pending state is re-checked under the object's lock. If it has changed,
                    // for example because Dispose moved it to Disposing, the object is dropped
                    // without running its work.
                    lock (initObj)
                    {
                        if (initObj.State == ObjectState.InitializationPending)
                        {
                            initObj.State = ObjectState.Initializing;
                        }
                        else if (initObj.State == ObjectState.UpdatePending)
                        {
                            initObj.State = ObjectState.Updating;
                        }
                        else continue;
                    }

                    if (initObj.State == ObjectState.Initializing)
                    {
                        // Work runs outside the lock so Dispose can keep polling the state;
                        // Dispose waits while the state is Initializing or Updating.
                        initObj.AsyncInitialize();
                        lock (initObj)
                        {
                            initObj.State = ObjectState.Initialized;
                        }
                    }

                    // Reached only for objects that were UpdatePending, a state that Update sets
                    // on IAsyncUpdatable objects before enqueuing them.
                    if (initObj.State == ObjectState.Updating)
                    {
                        ((IAsyncUpdatable)initObj).AsyncUpdate();
                        lock (initObj)
                        {
                            initObj.State = ObjectState.Updated;
                        }
                    }
                }
            }
        }
    }
}

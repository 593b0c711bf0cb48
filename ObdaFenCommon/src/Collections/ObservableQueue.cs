/*
 * Queue that raises CollectionChanged on the Dispatcher of its creating thread and can be capped
 * at a maximum depth. When the queue is capped and full, Enqueue drops the oldest item and reports
 * a Replace of it by the new item; otherwise Enqueue reports an Add. Dequeue and TryDequeue report
 * a Remove, Clear reports a Reset, and Peek and TryPeek raise nothing. Changes are made under a
 * private lock that callers can also take through SyncRoot.
 */
namespace ObdaFen.Common.Collections
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.Windows;

    public class ObservableQueue<T> : DependencyObject, IEnumerable<T>, INotifyCollectionChanged
    {
        private Queue<T> mQueue;

        /// <summary>
        /// Null means the queue has no limit; a value caps the item count.
        /// </summary>
        private Int32? mMaxQueueDepth;

        private object mSyncRoot;

        public Int32? MaxQueueDepth
        {
            get
            {
                return mMaxQueueDepth;
            }
            set
            {
                mMaxQueueDepth = value;
                // Lowering the cap trims the oldest items until Count equals the cap, e.g. 10
                // items with a cap of 4 drops 6; this trimming raises no notification.
                if (mMaxQueueDepth.HasValue && mQueue.Count >= mMaxQueueDepth.Value)
                {
                    lock (mSyncRoot)
                    {
                        while (mQueue.Count > mMaxQueueDepth.Value)
                        {
                            mQueue.Dequeue();
                        }
                    }
                }
            }
        }

        public Boolean IsFiniteDepth
        {
            get
            {
                return mMaxQueueDepth.HasValue;
            }
        }

        public Int32 Count
        {
            get
            {
                return mQueue.Count;
            }
        }

        /// <summary>
        /// Lets callers take the same lock to group several calls or to enumerate while other
        /// threads are active.
        /// </summary>
        public Object SyncRoot
        {
            get
            {
                return mSyncRoot;
            }
        }

        public ObservableQueue(Int32? maxQueueDepth = null)
        {
            mQueue = new Queue<T>();
            mSyncRoot = new object();

            // The cap is stored as given; the queue starts empty, so there is nothing to trim.
            mMaxQueueDepth = maxQueueDepth;
        }

        public void Enqueue(T value)
        {
            // Full check, e.g. with a cap of 3 and 3 items, the head is removed before the add,
            // keeping Count at 3; a cap of 0 would dequeue from an empty queue and throw
            // InvalidOperationException.
            if (mMaxQueueDepth.HasValue && mQueue.Count >= mMaxQueueDepth.Value)
            {
                lock (mSyncRoot)
                {
                    // remove first item to prevent the queue from being larger than the max queue depth
                    var oldValue = mQueue.Dequeue();

                    // add new item
                    mQueue.Enqueue(value);

                    // reset collection
                    if (CollectionChanged != null)
                    {
                        // Replace is raised while the lock is still held, and Invoke waits for the
                        // handlers, so other queue calls block until the handlers return.
                        this.Dispatcher.Invoke(new Action<T, T>((val, oldVal) =>
                        {
                            CollectionChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace, val, oldVal));
                        }), value, oldValue);
                    }
                }
            }
            else
            {
                lock (mSyncRoot)
                {
                    mQueue.Enqueue(value);
                }
                // Below the cap, Add is raised only after the lock is released.
                if (CollectionChanged != null)
                {
                    this.Dispatcher.Invoke(new Action<T>((val) =>
                    {
                        CollectionChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, val));
                    }), value);
                }
            }
        }

        public T Dequeue()
        {
            T value;
            lock (mSyncRoot)
            {
                // An empty queue throws InvalidOperationException here, before any notification.
                value = mQueue.Dequeue();
            }
            if (CollectionChanged != null)
            {
                this.Dispatcher.Invoke(new Action(() =>
                    {
                        this.Dispatcher.Invoke(new Action<T>((val) =>
                        {
                            CollectionChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, val));
                        }), value);
                    }));
            }

            return value;
        }

        public T Peek()
        {
            T value;
            lock (mSyncRoot)
            {
                // Throws InvalidOperationException when the queue is empty and never raises an
                // event.
                value = mQueue.Peek();
            }
            return value;
        }

        public Boolean TryDequeue(out T value)
        {
            lock (mSyncRoot)
            {
                // Checking and removing under one lock keeps two consumers from both taking the
                // last item.
                if (mQueue.Count > 0)
                {
                    value = mQueue.Dequeue();
                    if (CollectionChanged != null)
                    {
                        this.Dispatcher.Invoke(new Action<T>((val) =>
                        {
                            CollectionChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, val));
                        }), value);
                    }
                    return true;
                }
            }

            // An empty queue yields default(T) and false, with no event.
            value = default(T);
            return false;
        }

        public Boolean TryPeek(out T value)
        {
            lock (mSyncRoot)
            {
                if (mQueue.Count > 0)
                {
                    value = mQueue.Peek();
                    return true;
                }
            }

            value = default(T);
            return false;
        }

        public void Clear()
        {
            lock (mSyncRoot)
            {
                mQueue.Clear();
            }
            if (CollectionChanged != null)
            {
                this.Dispatcher.Invoke(new Action(() =>
                {
                    // Reset carries no items; listeners must re-read the queue.
                    CollectionChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
                }));
            }
        }

        public event NotifyCollectionChangedEventHandler CollectionChanged;

        public IEnumerator<T> GetEnumerator()
        {
            // Enumerates the live queue from head to tail outside the lock; hold SyncRoot while
            // enumerating if other threads may change the queue.
            return mQueue.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }
    }

}

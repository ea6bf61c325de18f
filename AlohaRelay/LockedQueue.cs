/*
 * Wraps a Queue<T> so that enqueue and dequeue run under one shared lock, letting several threads
 * add and take items in first-in, first-out order.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using NLog;

namespace AlohaRelay
{
    /// <summary>
    /// LockedQueue for message storaging
    /// </summary>
    internal class LockedQueue<T>
    {
        private object syncRoot = new object();
        private readonly Queue<T> collection = new Queue<T>();

        public int Count => collection.Count;

        /// <summary>
        /// Throws when the queue is empty, as Queue&lt;T&gt;.Dequeue does.
        /// </summary>
        public T Dequeue()
        {
            T value;

            lock (syncRoot)
            {
                value = collection.Dequeue();
            }

            return value;
        }

        public bool TryDequeue(out T item)
        {
            item = default(T);

            if (this.collection.Count > 0)
            {
                lock (this.syncRoot)
                {
                    // Checked again under the lock because another thread may take the last item
                    // between the unlocked check and entering the lock.
                    if (this.collection.Count > 0)
                    {
                        item = this.collection.Dequeue();

                        return true;
                    }
                }
            }

            return false;
        }

        public void Enqueue(T item)
        {
            lock (syncRoot)
            {
                collection.Enqueue(item);
            }
        }
    }
}

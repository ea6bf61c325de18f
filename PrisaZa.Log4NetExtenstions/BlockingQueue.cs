using System.Collections.Generic;

namespace PrisaZa.Log4NetExtenstions {
    /// <summary>
    /// Type safe locking queue. Retriever returns false at empty.
    /// </summary>
    public class BlockingQueue<T> {
        /// <summary>
        /// Every access to _queue goes through _queueLock; no call waits for items to arrive.
        /// </summary>
        readonly Queue<T> _queue;
        readonly object _queueLock;

        public BlockingQueue() {
            _queue = new Queue<T>();
            _queueLock = new object();
        }

        /// <summary>
        /// Known count of items.
        /// </summary>
        public int Count {
            get {
                lock (_queueLock) {
                    // Count is a snapshot; another thread may change it before the caller acts on
                    // it.
                    return _queue.Count;
                }
            }
        }

        /// <summary>
        /// Empties Queue.
        /// </summary>
        public void Clear() {
            lock (_queueLock) {
                _queue.Clear();
            }
        }

        /// <summary>
        /// Adds item to queue.
        /// </summary>
        public void Enqueue(T data) {
            lock (_queueLock) {
                _queue.Enqueue(data);
            }
        }

        /// <summary>
        /// Resrieves single item from queue.
        /// </summary>
        public bool TryDequeue(out T data) {
            var success = false;
            // On an empty queue, data is left as default(T) and false is returned.
            data = default( T );

            lock(_queueLock) {
                if (_queue.Count > 0) {
                    data = _queue.Dequeue();
                    success = true;
                }
            }

            return success;
        }
    }
}

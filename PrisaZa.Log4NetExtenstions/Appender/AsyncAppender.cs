using System;
using System.Threading;
using log4net.Appender;
using log4net.Core;
using log4net.Util;

namespace PrisaZa.Log4NetExtenstions.Appender
{
    public abstract class AsyncAppender : AppenderSkeleton, IDisposable
    {
        private bool _disposed;
        private BlockingQueue<LoggingEvent> _queue;
        private Thread _thread;

        protected AsyncAppender()
        {
            MaxQueueCount = 250;
            _queue = new BlockingQueue<LoggingEvent>();
            // A background thread does not keep the process alive at exit.
            _thread = new Thread(Run) { IsBackground = true };
            _thread.Start();
        }

        public int MaxQueueCount { get; set; }

        public void Flush()
        {
            // Read once: Dispose may clear the field on another thread meanwhile.
            var queue = _queue;
            while (queue != null && queue.Count > 0)
            {
                LoggingEvent e;
                if (queue.TryDequeue(out e))
                {
                    string message;
                    try
                    {
                        message = RenderLoggingEvent(e);
                    }
                    catch (Exception ex)
                    {
                        // As with Send, a failed render goes to the ErrorHandler and the next event goes on.
                        ErrorHandler.Error("Unable to render message.", ex, ErrorCode.GenericFailure);
                        continue;
                    }
                    Send(message);
                }
            }
        }

        public void Dispose()
        {
            // Dispose of unmanaged resources.
            Dispose(true);
            // Suppress finalization.
            GC.SuppressFinalize(this);
        }

        protected override void Append(LoggingEvent loggingEvent)
        {
            // At the limit the whole backlog is dropped and this event is not queued either; with
            // 250, the 251st call discards 250 entries and reports one error.
            if (_queue.Count >= MaxQueueCount)
            {
                _queue.Clear();
                ErrorHandler.Error(string.Format("Too many log events ({0}) buffered in {1}", MaxQueueCount, Name));
            }
            else
            {
                _queue.Enqueue(loggingEvent);
            }
        }

        protected abstract void Send(string message);

        private void Dispose(bool disposeManagedResources)
        {
            // Process only if mananged and unmanaged resources have
            // not been disposed.
            if (!_disposed)
            {
                if (disposeManagedResources)
                {
                    // Dispose managed resources; buffered events are sent first.
                    Flush();
                    _queue.Clear();
                    _queue = null;
                    _thread = null;
                }

                // there are no unmanaged resources to release, but
                // if we add them, they need to be released here.
            }
            _disposed = true;
        }

        private void Run()
        {
            // Dispose sets _queue to null, which ends this loop; until then it drains the queue,
            // then waits a second.
            while (_queue != null)
            {
                Flush();
                Thread.Sleep(1000);
            }
        }
    }
}

/*
 * Keeps callbacks for each ViewModelMessages value; NotifyColleagues calls each one registered for
 * a message, in registration order, passing the same args to all. A callback registered twice runs
 * twice, and nothing here removes one.
 */
using System;
using System.Collections.Generic;

namespace DalraNo.Helpers.Mediator
{
    /// <summary>
    /// Passes messages between view models that do not know each other.
    /// </summary>
    internal sealed class Mediator
    {
        private readonly Dictionary<ViewModelMessages, List<Action<object>>> _colleagues = new();

        public static Mediator Instance { get; } = new();

        public void Register(Action<object> callback, ViewModelMessages message)
        {
            lock (_colleagues)
            {
                if (!_colleagues.TryGetValue(message, out var callbacks))
                {
                    _colleagues[message] = callbacks = new List<Action<object>>();
                }
                callbacks.Add(callback);
            }
        }

        public void NotifyColleagues(ViewModelMessages message, object args)
        {
            Action<object>[] callbacks;
            lock (_colleagues)
            {
                // The list is copied under the lock and the callbacks run outside it, so a
                // callback may Register without changing the list being walked; a callback added
                // meanwhile waits for the next notification.
                callbacks = _colleagues.TryGetValue(message, out var registered) ? registered.ToArray() : Array.Empty<Action<object>>();
            }
            foreach (var callback in callbacks)
            {
                callback(args);
            }
        }
    }
}

using System;
using System.Collections.Generic;

namespace ValsaLix.MVVMLib
{
    /// <summary>
    /// Passes messages between view models that do not know each other: callbacks registered for a
    /// message are called, in the order of registration, each time a colleague notifies it.
    /// </summary>
    public class Mediator
    {
        private readonly Dictionary<string, List<Action<object>>> callbacks = new Dictionary<string, List<Action<object>>>();

        public void Register(string message, Action<object> callback)
        {
            List<Action<object>> list;
            if (!callbacks.TryGetValue(message, out list))
            {
                list = new List<Action<object>>();
                callbacks.Add(message, list);
            }

            list.Add(callback);
        }

        /// <summary>
        /// A message nobody registered for is dropped. A callback registered while the message is
        /// being delivered first hears the next one.
        /// </summary>
        public void NotifyColleagues(string message, object args)
        {
            List<Action<object>> list;
            if (callbacks.TryGetValue(message, out list))
            {
                foreach (Action<object> callback in list.ToArray())
                {
                    callback(args);
                }
            }
        }
    }
}

using System;
using System.Collections.Generic;

namespace Events
{
    /// <summary>
    /// Game-wide events. Send runs the handlers subscribed to the event, higher priority first and
    /// in subscription order within a priority. A handler may unsubscribe itself or another one
    /// while the event is being sent: a handler removed that way is not run afterwards, and one
    /// subscribed during a Send first runs for the next Send.
    /// </summary>
    public static class EventDispatcher
    {
        private class Subscription
        {
            public Action<EventInfo> Handler;
            public SubscribePriority Priority;
            public bool Removed;
        }

        private static readonly Dictionary<EventId, List<Subscription>> subscriptions = new Dictionary<EventId, List<Subscription>>();

        public static void Subscribe(EventId id, Action<EventInfo> handler, SubscribePriority priority = SubscribePriority.Normal)
        {
            List<Subscription> list;
            if (!subscriptions.TryGetValue(id, out list))
            {
                list = new List<Subscription>();
                subscriptions.Add(id, list);
            }

            // Inserted after every subscription of the same or a higher priority.
            int index = 0;
            while (index < list.Count && list[index].Priority >= priority)
            {
                index++;
            }
            list.Insert(index, new Subscription { Handler = handler, Priority = priority });
        }

        /// <summary>
        /// Removes the first subscription of this handler to the event, if there is one.
        /// </summary>
        public static void Unsubscribe(EventId id, Action<EventInfo> handler)
        {
            List<Subscription> list;
            if (!subscriptions.TryGetValue(id, out list))
            {
                return;
            }

            for (int i = 0; i < list.Count; i++)
            {
                if (list[i].Handler == handler)
                {
                    list[i].Removed = true;
                    list.RemoveAt(i);
                    return;
                }
            }
        }

        public static void Send(EventId id, params object[] parameters)
        {
            List<Subscription> list;
            if (!subscriptions.TryGetValue(id, out list))
            {
                return;
            }

            EventInfo info = new EventInfo(parameters);
            foreach (Subscription subscription in list.ToArray())
            {
                if (!subscription.Removed)
                {
                    subscription.Handler(info);
                }
            }
        }
    }
}

// Replacement for the unserved Prism library: EventBase, the subscription list shared by PubSubEvent and PubSubEvent<T>.
namespace Prism.Events
{
    public abstract class EventBase
    {
        // Subscribers are kept by strong reference (the keep-alive flag is accepted but not needed): unsubscribe to release them.
        private readonly List<Subscription> _subscriptions = new();

        /// <summary>The synchronization context for ThreadOption.UIThread, set by the event aggregator.</summary>
        public SynchronizationContext SynchronizationContext { get; set; }

        public virtual void Unsubscribe(SubscriptionToken token)
        {
            lock (_subscriptions)
            {
                _subscriptions.RemoveAll(s => s.Token.Equals(token));
            }
        }

        protected SubscriptionToken InternalSubscribe(Delegate action, ThreadOption threadOption, Func<object, bool> filter)
        {
            ArgumentNullException.ThrowIfNull(action);
            var subscription = new Subscription(new SubscriptionToken(Unsubscribe), action, threadOption, filter);
            lock (_subscriptions)
            {
                _subscriptions.Add(subscription);
            }

            return subscription.Token;
        }

        /// <summary>Removes the first subscription made with this handler.</summary>
        protected void InternalUnsubscribe(Delegate action)
        {
            lock (_subscriptions)
            {
                int index = _subscriptions.FindIndex(s => s.Action.Equals(action));
                if (index >= 0)
                {
                    _subscriptions.RemoveAt(index);
                }
            }
        }

        /// <summary>Calls every subscriber whose filter accepts the payload, each on its thread option.</summary>
        protected void InternalPublish(object payload, Action<Delegate> invoke)
        {
            Subscription[] subscriptions;
            lock (_subscriptions)
            {
                subscriptions = _subscriptions.ToArray();
            }

            foreach (Subscription subscription in subscriptions)
            {
                if (subscription.Filter != null && !subscription.Filter(payload))
                {
                    continue;
                }

                Delegate action = subscription.Action;
                switch (subscription.ThreadOption)
                {
                    case ThreadOption.BackgroundThread:
                        ThreadPool.QueueUserWorkItem(_ => invoke(action));
                        break;
                    case ThreadOption.UIThread when SynchronizationContext != null:
                        SynchronizationContext.Post(_ => invoke(action), null);
                        break;
                    default:
                        invoke(action);
                        break;
                }
            }
        }

        private sealed record Subscription(SubscriptionToken Token, Delegate Action, ThreadOption ThreadOption, Func<object, bool> Filter);
    }
}

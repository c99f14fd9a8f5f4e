// Replacement for the unserved Prism library: PubSubEvent and PubSubEvent<T>, events published through the event aggregator.
namespace Prism.Events
{
    /// <summary>An event without payload.</summary>
    public class PubSubEvent : EventBase
    {
        public SubscriptionToken Subscribe(Action action) => Subscribe(action, ThreadOption.PublisherThread);

        public SubscriptionToken Subscribe(Action action, ThreadOption threadOption) => Subscribe(action, threadOption, false);

        public virtual SubscriptionToken Subscribe(Action action, ThreadOption threadOption, bool keepSubscriberReferenceAlive) =>
            InternalSubscribe(action, threadOption, null);

        public virtual void Publish() => InternalPublish(null, a => ((Action)a)());
    }

    /// <summary>An event with a payload of type T.</summary>
    public class PubSubEvent<TPayload> : EventBase
    {
        public SubscriptionToken Subscribe(Action<TPayload> action) => Subscribe(action, ThreadOption.PublisherThread);

        public SubscriptionToken Subscribe(Action<TPayload> action, ThreadOption threadOption) => Subscribe(action, threadOption, false);

        public SubscriptionToken Subscribe(Action<TPayload> action, ThreadOption threadOption, bool keepSubscriberReferenceAlive) =>
            Subscribe(action, threadOption, keepSubscriberReferenceAlive, null);

        /// <summary>Subscribes; the filter, when given, decides per payload whether the action is called.</summary>
        public virtual SubscriptionToken Subscribe(Action<TPayload> action, ThreadOption threadOption, bool keepSubscriberReferenceAlive,
            Predicate<TPayload> filter) =>
            InternalSubscribe(action, threadOption, filter == null ? null : payload => filter((TPayload)payload));

        public virtual void Publish(TPayload payload) => InternalPublish(payload, a => ((Action<TPayload>)a)(payload));

        public virtual void Unsubscribe(Action<TPayload> subscriber) => InternalUnsubscribe(subscriber);
    }
}

// Replacement for the unserved Prism library: the token that identifies one subscription; disposing it unsubscribes.
namespace Prism.Events
{
    public sealed class SubscriptionToken : IEquatable<SubscriptionToken>, IDisposable
    {
        private readonly Guid _id = Guid.NewGuid();
        private Action<SubscriptionToken> _unsubscribe;

        public SubscriptionToken(Action<SubscriptionToken> unsubscribeAction)
        {
            _unsubscribe = unsubscribeAction;
        }

        public bool Equals(SubscriptionToken other) => other != null && _id == other._id;

        public override bool Equals(object obj) => Equals(obj as SubscriptionToken);

        public override int GetHashCode() => _id.GetHashCode();

        public void Dispose()
        {
            Action<SubscriptionToken> unsubscribe = Interlocked.Exchange(ref _unsubscribe, null);
            unsubscribe?.Invoke(this);
        }
    }
}

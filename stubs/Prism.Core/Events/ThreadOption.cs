// Replacement for the unserved Prism library: where an event subscriber is called.
namespace Prism.Events
{
    public enum ThreadOption
    {
        /// <summary>At once, on the publisher's thread.</summary>
        PublisherThread,

        /// <summary>Posted to the synchronization context the event aggregator was created on (at once where there was none).</summary>
        UIThread,

        /// <summary>On a thread-pool thread.</summary>
        BackgroundThread
    }
}

using System.Runtime.CompilerServices;

using Prism.Events;
using Prism.Ioc;

namespace LanviTia.Gen7.Swimming.WpfCommon.Helpers
{
    /// <summary>
    /// <c>await UiThreadAwaiter.Thread;</c> continues on the UI thread. The UI thread's context is the
    /// one the application's event aggregator captured when it was created (on the UI thread); with
    /// no such context the code simply continues where it is.
    /// </summary>
    public sealed class UiThreadAwaiter : INotifyCompletion
    {
        private readonly SynchronizationContext _context;

        private UiThreadAwaiter(SynchronizationContext context)
        {
            _context = context;
        }

        public static UiThreadAwaiter Thread => new(FindUiContext());

        public bool IsCompleted => _context == null || SynchronizationContext.Current == _context;

        public UiThreadAwaiter GetAwaiter() => this;

        public void GetResult()
        {
        }

        public void OnCompleted(Action continuation) => _context.Post(_ => continuation(), null);

        private static SynchronizationContext FindUiContext()
        {
            var container = ContainerLocator.Current;
            if (container == null || !container.IsRegistered<IEventAggregator>()) return null;
            return container.Resolve<IEventAggregator>().GetEvent<UiContextProbeEvent>().SynchronizationContext;
        }

        /// <summary>An event no one publishes: asking the aggregator for it yields the UI context.</summary>
        private sealed class UiContextProbeEvent : PubSubEvent
        {
        }
    }
}

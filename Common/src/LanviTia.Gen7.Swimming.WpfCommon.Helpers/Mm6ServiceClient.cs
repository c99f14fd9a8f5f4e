using LanviTia.Gen7.Swimming.MMConnections.Services;

using Prism.Ioc;

namespace LanviTia.Gen7.Swimming.WpfCommon.Helpers
{
    /// <summary>
    /// The client's end of the meet-management link. It is resolved anew each time, so the link's
    /// state is shared by all instances: once initialized it stays initialized, bound to a course
    /// and session, and cycling closes and reopens the client's meet-management service (when one is
    /// registered; otherwise the timer's own port is the only one cycled).
    /// </summary>
    public class Mm6ServiceClient
    {
        private static readonly object Lock = new();
        private static bool _isInitialized;

        private readonly IContainerProvider _containerProvider;

        public Mm6ServiceClient(IContainerProvider containerProvider)
        {
            _containerProvider = containerProvider;
        }

        public static int CourseId { get; private set; }

        public static int SessionId { get; private set; }

        public bool IsInitialized
        {
            get
            {
                lock (Lock) return _isInitialized;
            }
        }

        public void Initialize()
        {
            lock (Lock) _isInitialized = true;
            var service = Service;
            if (service is { IsOpen: false }) _ = service.Open();
        }

        public void SetCurrentSession(int courseId, int sessionId)
        {
            CourseId = courseId;
            SessionId = sessionId;
        }

        public async void CyclePort()
        {
            var service = Service;
            if (service == null) return;
            await service.Close();
            await service.Open();
        }

        private BaseMeetMgmtAlphaService Service =>
            _containerProvider.IsRegistered<BaseMeetMgmtAlphaService>() ? _containerProvider.Resolve<BaseMeetMgmtAlphaService>() : null;
    }
}

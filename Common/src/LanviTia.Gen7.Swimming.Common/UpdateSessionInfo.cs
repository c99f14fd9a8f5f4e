using LanviTia.Gen7.Swimming.Common.DatabaseModels;

namespace LanviTia.Gen7.Swimming.Common
{
    /// <summary>A session whose number, start time and tag were edited.</summary>
    public record UpdateSessionInfo
    {
        public UpdateSessionInfo()
        {
        }

        public UpdateSessionInfo(Session session)
        {
            Session = session;
        }

        public Session Session { get; set; }
    }
}

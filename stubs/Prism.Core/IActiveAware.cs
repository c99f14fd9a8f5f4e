// Replacement for the unserved Prism library: IActiveAware, set by regions on the views (and their view models) they activate.
namespace Prism
{
    public interface IActiveAware
    {
        bool IsActive { get; set; }

        event EventHandler IsActiveChanged;
    }
}

namespace LanviTia.Gen7.Swimming.Common.Interfaces
{
    /// <summary>A view model's depth in the navigation hierarchy (-1 for pages outside it).</summary>
    public interface INavigationDepth
    {
        int NavigationDepth { get; }
    }
}

namespace LanviTia.CommonData.Enums
{
    /// <summary>The two courses of a pool, valued as their course ids.</summary>
    public enum PoolModes
    {
        Short25M = 1,
        Long50M = 2
    }
}

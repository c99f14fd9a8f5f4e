namespace LanviTia.CommonData.Enums
{
    /// <summary>The project's own icons shown by CustomPackIcon.</summary>
    public enum CustomPackIconKind
    {
        CologradoLogoIcon
    }
}

namespace LanviTia.Gen7.Swimming.Common.OtherModels
{
    /// <summary>Accompanies an uploaded serial lane-mapping (configuration) file.</summary>
    public record SerialConfigFileInfo
    {
    }
}

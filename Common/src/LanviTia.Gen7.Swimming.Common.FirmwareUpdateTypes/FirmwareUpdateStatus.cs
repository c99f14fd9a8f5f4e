namespace LanviTia.Gen7.Swimming.Common.FirmwareUpdateTypes
{
    /// <summary>Where a device's firmware update stands, and why it cannot be updated.</summary>
    public enum FirmwareUpdateStatus
    {
        Undefined,
        Queued,
        UploadingFile,
        CommandSent,
        Preparing,
        Erasing,
        Writing,
        Verifying,
        Reflashing,
        Rebooting,
        Completed,
        OutDated,
        OutDatedWithRampFailures,
        UnableToUpdateForUnknownReason,
        VersionConflict
    }
}

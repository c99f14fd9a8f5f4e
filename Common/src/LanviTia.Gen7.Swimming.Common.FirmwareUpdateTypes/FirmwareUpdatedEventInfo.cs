namespace LanviTia.Gen7.Swimming.Common.FirmwareUpdateTypes
{
    /// <summary>Outcome of a firmware update run.</summary>
    public record FirmwareUpdatedEventInfo
    {
        public FirmwareUpdatedEventInfo()
        {
        }

        public FirmwareUpdatedEventInfo(bool changesMade, bool completed, bool serverUpdateSuccessful)
        {
            ChangesMade = changesMade;
            Completed = completed;
            ServerUpdateSuccessful = serverUpdateSuccessful;
        }

        /// <summary>Timer or peripheral firmware was changed.</summary>
        public bool ChangesMade { get; set; }

        /// <summary>The run finished without failure or cancellation.</summary>
        public bool Completed { get; set; }

        public bool ServerUpdateSuccessful { get; set; }
    }
}

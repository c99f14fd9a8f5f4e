namespace LanviTia.Gen7.Swimming.Common.Enums
{
    /// <summary>The three stages of sending a session's event sequence, in their order.</summary>
    public enum EventSequenceUpdateStage
    {
        ClearExistingSequences,
        UpdateSequences,
        FinalizePhasingIndexes
    }
}

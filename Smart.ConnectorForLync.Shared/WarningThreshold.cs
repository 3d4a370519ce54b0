namespace Smart.ConnectorForLync.Shared
{
    /// <summary>
    /// Explicit values 0, 25, 50, 100 and 500; casting yields these numbers, not the ordinals.
    /// </summary>
    public enum WarningThreshold
    {
        Tier0 = 0,
        Tier1 = 25,
        Tier2 = 50,
        Tier3 = 100,
        Tier4 = 500
    }
}

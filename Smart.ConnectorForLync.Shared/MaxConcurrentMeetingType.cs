/*
 * Tiers carry explicit values, so casting to int yields 0, 30, 55, 250 or 500.
 */
namespace Smart.ConnectorForLync.Shared
{
    public enum MaxConcurrentMeetingType
    {
        Tier0 = 0,
        Tier1 = 30,
        Tier2 = 55,
        Tier3 = 250,
        Tier4 = 500,
    }
}

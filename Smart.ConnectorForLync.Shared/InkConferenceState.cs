/*
 * Lifecycle states of an ink conference; values are implicit, 0 to 5 in declared order.
 */
namespace Smart.ConnectorForLync.Shared
{
    public enum InkConferenceState
    {
        CreatingInkConference,
        WaitingForPresenterToJoin,
        Active,
        InGracePeriod,
        FailedTermination,
        Terminated
    }
}

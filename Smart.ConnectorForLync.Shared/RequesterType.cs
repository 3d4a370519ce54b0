/*
 * Role of the requester: Host is 0 and Viewer is 1.
 */
namespace Smart.ConnectorForLync.Shared
{
    public enum RequesterType
    {
        Host,
        Viewer
    }
}

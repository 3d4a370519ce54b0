/*
 * Client kinds. All's value 3 equals Standalone (1) combined bitwise with SRS (2).
 */
namespace Smart.ConnectorForLync.Shared
{
    public enum ClientType
    {
        None = 0,
        Standalone = 1,
        SRS = 2,
        All = 3
    }
}

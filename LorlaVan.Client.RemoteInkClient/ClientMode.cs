/*
 * Three client modes, valued 0, 1 and 2 in declaration order.
 */
namespace LorlaVan.Client.RemoteInkClient
{
    public enum ClientMode
    {
        Room,
        Thin,
        Personal
    }
}

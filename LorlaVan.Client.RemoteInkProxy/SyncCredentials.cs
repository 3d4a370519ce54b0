namespace LorlaVan.Client.RemoteInkProxy
{
}

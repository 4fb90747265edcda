/// <summary>
/// Keeps the application host for the UI between InitializeUiHost and UninitializeUiHost.
/// </summary>
static class CmjApplicationUiHost
{
    private static unsafe ImjRemoteApplicationHost* s_pApplicationHost;

    internal static unsafe void Initialize(ImjRemoteApplicationHost* pApplicationHost)
    {
        s_pApplicationHost = pApplicationHost;
    }

    internal static unsafe void Uninitialize()
    {
        s_pApplicationHost = null;
    }
}

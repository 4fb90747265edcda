using Elnerex.Wildcat.RestClient.RemoteFiles;

/// <summary>
/// Managed wrapper of the native host pointer that each place gets as its host. The pointer is not
/// owned and must outlive the place.
/// </summary>
class CmjRemoteFileClientHost : IRemoteFileClientHost
{
    public unsafe CmjRemoteFileClientHost(ImjRemoteBridgeHost* pHost)
    {
        m_pHost = pHost;
    }

    private unsafe ImjRemoteBridgeHost* m_pHost;
}

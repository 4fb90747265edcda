/*
 * Receives client and network notifications for one native REST client through a pointer it does
 * not own. The constructor stores the pointer, and Uninitialize clears it.
 */
using Elnerex.Wildcat.RestClient.Wildcat;
using Elnerex.Wildcat.RestClient;
using Elnerex.Wildcat.Network;

public class CmjWildcatRestClientNotifications : IWildcatClientNotifications, INetworkNotificationCallbacks
{
    public unsafe CmjWildcatRestClientNotifications(CmjWildcatRestClient* pRestClient)
    {
        m_pRestClient = pRestClient;
    }

    public unsafe void Uninitialize()
    {
        m_pRestClient = null;
    }

    private unsafe CmjWildcatRestClient* m_pRestClient;
}

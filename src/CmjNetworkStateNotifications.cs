/*
 * Declares a receiver of network notifications whose class body adds no members.
 */
using Elnerex.Wildcat.RestClient;
using Elnerex.Wildcat.Network;

public class CmjNetworkStateNotifications : INetworkNotificationCallbacks
{

}

// Stand-in for the maker's REST client: the request callbacks, the service data classes, the
// notification interfaces and the remote socket client.
using System;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Serialization;

namespace Elnerex.Wildcat.RestClient
{
    public interface IRestRequestError
    {
        int StatusCode { get; }
    }

    public class RestRequestCallbacks
    {
        public virtual void OnRequestCompleted()
        {
        }

        public virtual void OnRequestFailed(IRestRequestError errorInfo, bool willRetry)
        {
        }

        public virtual void OnRequestCanceled(bool taskWasCanceled)
        {
        }
    }

    [DataContract]
    public class WildcatFile
    {
    }

    [DataContract]
    public class WildcatFolder
    {
    }

    [DataContract]
    public class WildcatFileVersion
    {
    }

    [DataContract]
    public class WildcatUser
    {
    }

    [DataContract]
    public class WildcatUserAcl
    {
    }
}

namespace Elnerex.Wildcat.RestClient.Wildcat
{
    public interface IWildcatClientNotifications
    {
    }
}

namespace Elnerex.Wildcat.Network
{
    public interface INetworkNotificationCallbacks
    {
    }
}

namespace Elnerex.Wildcat.RestClient.RemoteSocket
{
    public class RemoteSocketClient
    {
        private Socket m_socket;

        public event EventHandler OnReceivedEvent;
        public event EventHandler OnError;
        public event EventHandler OnConnected;
        public event EventHandler OnDisconnected;
        public event EventHandler OnReconnecting;
        public event EventHandler OnReconnectFailed;

        /// <summary>
        /// Whether the socket is connected now: a socket whose peer has closed reads as readable
        /// with nothing to read.
        /// </summary>
        public bool Connected
        {
            get
            {
                return m_socket != null && m_socket.Connected && !(m_socket.Poll(0, SelectMode.SelectRead) && m_socket.Available == 0);
            }
        }

        public void Connect(string host, int port)
        {
            m_socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            try
            {
                m_socket.Connect(host, port);
            }
            catch (SocketException)
            {
                OnError?.Invoke(this, EventArgs.Empty);
                return;
            }
            OnConnected?.Invoke(this, EventArgs.Empty);
        }
    }
}

/*
 * Tracks one REST request for a native host. The constructor stores the host pointer and the
 * request type, then allocates a 24-byte request id in native memory and registers the callback in
 * the module registry. On a failure it records the HTTP status code and casts it straight to a
 * REST error. Subclasses call OnAfterSendRequest and then PerformCleanup to mark completion,
 * unregister the callback and free the id. PerformCleanup nulls the id pointer, so a repeated call
 * frees nothing, though it still unregisters again.
 */
using System;
using System.Runtime.InteropServices;
using Elnerex.Wildcat.RestClient;
using System.Net.Http;
using Elnerex.IO;

public class CmjWildcatRequestCallback : RestRequestCallbacks
{

    public unsafe CmjWildcatRequestCallback(CmjWildcatRequestCallbackHost* pHost, EmjWildcatRestRequestType requestType)
    {
        m_pHost = pHost;
        m_requestType = requestType;
        // Initialize runs after both fields are assigned, so the callback is registered only once
        // its host and request type hold their values.
        this.Initialize();
    }

    public unsafe CmjWildcatRequestCallbackHost* GetHost()
    {
        return m_pHost;
    }

    /// <summary>
    /// Replaces the host without freeing the previous one; nothing in this class deletes the host
    /// pointer.
    /// </summary>
    public unsafe void SetHost(CmjWildcatRequestCallbackHost* pHost)
    {
        m_pHost = pHost;
    }

    public EmjWildcatRestError GetRestError()
    {
        return m_restError;
    }

    public Int32 GetHttpStatusCode()
    {
        return m_httpStatusCode;
    }

    public EmjWildcatRestRequestType GetRequestType()
    {
        return m_requestType;
    }

    public override void OnRequestCanceled([MarshalAs(UnmanagedType.U1)]Boolean taskWasCanceled)
    {
    }

    /// <summary>
    /// Records the HTTP status of the failed request and the REST error it maps to.
    /// </summary>
    public override void OnRequestFailed(IRestRequestError errorInfo, [MarshalAs(UnmanagedType.U1)]Boolean willRetry)
    {
        // The code is recorded on every failure, including one that will be retried, so the last
        // failure's values win.
        m_httpStatusCode = errorInfo.StatusCode;
        m_restError = GetError(m_httpStatusCode);
    }

    public void SetErrorInternal(EmjWildcatRestError restError)
    {
        m_restError = restError;
    }

    /// <summary>
    /// Gives the callback its request id and registers it in the module's callback registry.
    /// </summary>
    private unsafe void Initialize()
    {
        // The id comes from Module1.@new, and the only release is in PerformCleanup, which passes
        // the same 24-byte size.
        m_pRequestId = (CmjWildcatId*)Module1.@new(24u);
        // With no registry the id is still allocated, but registration is skipped.
        if (Module1.s_pCallbackRegistry != null)
        {
            Module1.RegisterCallback(Module1.s_pCallbackRegistry, this);
        }
    }

    /// <summary>
    /// Marks the callback finished.
    /// </summary>
    protected void OnAfterSendRequest()
    {
        m_isFinished = true;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    protected Boolean IsFinished()
    {
        return m_isFinished;
    }

    protected unsafe void PerformCleanup()
    {
        if (Module1.s_pCallbackRegistry != null)
        {
            Module1.UnregisterCallback(Module1.s_pCallbackRegistry, this);
        }
        if (m_pRequestId != null)
        {
            // The size passed here matches the 24 bytes allocated in Initialize.
            Module1.delete(m_pRequestId, 24UL);
        }
        // Clearing the pointer keeps a repeated cleanup from deleting the same memory twice.
        m_pRequestId = null;
    }
    private static EmjWildcatRestError GetError(Int32 statusCode)
    {
        // A plain cast with no lookup: status 404 becomes (EmjWildcatRestError)404, and codes with
        // no named enum value pass through as raw numbers.
        return (EmjWildcatRestError)statusCode;
    }
    /// <summary>
    /// OnAfterSendRequest is the only code that sets this flag, and nothing resets it.
    /// </summary>
    private Boolean m_isFinished;
    private Int32 m_httpStatusCode;
    private unsafe CmjWildcatId* m_pRequestId;
    private EmjWildcatRestError m_restError;
    private unsafe CmjWildcatRequestCallbackHost* m_pHost;
    private EmjWildcatRestRequestType m_requestType;
}

/*
 * Ends a request callback once, on success or on a failure that will not be retried.
 */
using System;
using System.Runtime.InteropServices;
using Elnerex.Wildcat.RestClient;

public class CmjMftRequestCallback : CmjWildcatRequestCallback
{

    public unsafe CmjMftRequestCallback(CmjWildcatRequestCallbackHost* pHost, EmjWildcatRestRequestType requestType) : base(pHost, requestType)
    {
    }

    public override void OnRequestCompleted()
    {
        // The IsFinished check keeps the cleanup from running twice, because OnRequestFailed also
        // routes here.
        if (!this.IsFinished())
        {
            OnAfterSendRequest();
            PerformCleanup();
        }
    }

    public override void OnRequestFailed(IRestRequestError errorInfo, [MarshalAs(UnmanagedType.U1)]Boolean willRetry)
    {
        // A failure that will be retried leaves the callback registered. This override does not
        // call the base one, so no status code or error is recorded here.
        if (!willRetry)
        {
            OnRequestCompleted();
        }
    }

    /// <summary>
    /// Cancellation neither marks the callback finished nor unregisters it.
    /// </summary>
    public override void OnRequestCanceled([MarshalAs(UnmanagedType.U1)]Boolean taskWasCanceled)
    {
    }
}

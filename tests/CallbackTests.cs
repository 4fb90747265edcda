/*
 * Checks the request callbacks against Module1's static s_pCallbackRegistry, a rooted HashSet of
 * callbacks that it reads under a lock on the set. A callback's private m_pRequestId field is read
 * through a DynamicMethod. The tests show that an MFT callback registers itself on construction
 * with a nonzero request id. It stays registered while a failure will be retried, and leaves the
 * set with its id cleared on the final failure. A failed request keeps the HTTP status both as its
 * status code and as its rest error.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Reflection.Emit;
using Elnerex.Wildcat.RestClient;
using Xunit;

public unsafe class CallbackTests
{
    private sealed class RequestError : IRestRequestError
    {
        public int StatusCode { get; set; }
    }

    private static bool IsRegistered(CmjWildcatRequestCallback callback)
    {
        // GetObjectTarget unwraps the rooted registry to its HashSet; membership is read while
        // holding the set's own lock.
        var callbacks = (HashSet<CmjWildcatRequestCallback>)Module1.GetObjectTarget((gcroot_Object*)Module1.s_pCallbackRegistry);
        lock (callbacks)
        {
            return callbacks.Contains(callback);
        }
    }

    private static long RequestId(CmjWildcatRequestCallback callback)
    {
        // The dynamic method is attached to the callback type with visibility checks skipped, so
        // it can load the non-public m_pRequestId; the pointer comes back as an IntPtr and is
        // widened to long.
        var method = new DynamicMethod("RequestId", typeof(IntPtr), new[] { typeof(CmjWildcatRequestCallback) }, typeof(CmjWildcatRequestCallback), true);
        ILGenerator il = method.GetILGenerator();
        il.Emit(OpCodes.Ldarg_0);
        il.Emit(OpCodes.Ldfld, typeof(CmjWildcatRequestCallback).GetField("m_pRequestId", BindingFlags.NonPublic | BindingFlags.Instance));
        il.Emit(OpCodes.Ret);
        return (long)(IntPtr)method.Invoke(null, new object[] { callback });
    }

    [Fact]
    public void MftCallbackCompletesOnceAndOnlyOnTheLastFailure()
    {
        var host = (CmjWildcatRequestCallbackHost*)Module1.@new(40u);
        var callback = new CmjMftRequestCallback(host, (EmjWildcatRestRequestType)1);
        long requestId = RequestId(callback);
        Assert.NotEqual(0L, requestId);
        Assert.True(IsRegistered(callback));

        // A failure with willRetry true keeps the callback registered; only the failure with false
        // removes it and zeroes its request id.
        callback.OnRequestFailed(new RequestError { StatusCode = 503 }, true);
        Assert.True(IsRegistered(callback));
        callback.OnRequestFailed(new RequestError { StatusCode = 503 }, false);
        Assert.False(IsRegistered(callback));
        Assert.Equal(0L, RequestId(callback));

        // After re-registering by hand, completion leaves the callback in the set; the closing
        // Unregister returns the shared static registry to its earlier state for other tests.
        Module1.RegisterCallback(Module1.s_pCallbackRegistry, callback);
        callback.OnRequestCompleted();
        Assert.True(IsRegistered(callback));
        Module1.UnregisterCallback(Module1.s_pCallbackRegistry, callback);
    }

    [Fact]
    public void FailedRequestKeepsItsStatusAndError()
    {
        // With a null host, a 404 failure is kept both as the status code and as
        // EmjWildcatRestError 404, so here the error value equals the HTTP code.
        var callback = new CmjWildcatRequestCallback(null, (EmjWildcatRestRequestType)2);
        callback.OnRequestFailed(new RequestError { StatusCode = 404 }, false);
        Assert.Equal(404, callback.GetHttpStatusCode());
        Assert.Equal((EmjWildcatRestError)404, callback.GetRestError());
        Assert.Equal((EmjWildcatRestRequestType)2, callback.GetRequestType());
    }
}

/*
 * Checks that bridge trampolines look up a handler by event id and call it with the right object
 * and its stored context. Register writes OnEvent's address and a context into two parallel tables
 * at the same index, and OnEvent records its arguments in thread-local fields that the asserts
 * read.
 */
using System;
using Xunit;

public unsafe class EventTests
{
    /// <summary>
    /// Thread-local, so tests running on other threads cannot overwrite the values this test
    /// checks.
    /// </summary>
    [ThreadStatic]
    private static long s_holder;
    [ThreadStatic]
    private static long s_context;

    private static void OnEvent(CmjCliObjectHolder* holder, void* context)
    {
        s_holder = (long)holder;
        s_context = (long)context;
    }

    private static void Register(SmjEventTable* handlers, SmjEventTable* contexts, EmjEventId eventId, void* context)
    {
        // The handler table stores OnEvent's raw address as a long, and the trampoline reads the
        // context from the same index of the contexts table.
        handlers->Entries[(int)eventId] = (long)(void*)(delegate*<CmjCliObjectHolder*, void*, void>)&OnEvent;
        contexts->Entries[(int)eventId] = (long)context;
    }

    [Fact]
    public void RemoteFileBridgeTrampolineRaisesTheRegisteredHandlerWithTheHolderAndItsContext()
    {
        CmjRemoteFileBridge* bridge = (CmjRemoteFileBridge*)Module1.@new((uint)sizeof(CmjRemoteFileBridge));
        CmjCliObjectHolder* holder = (CmjCliObjectHolder*)Module1.@new(12u);
        Register(&bridge->EventHandlers, &bridge->EventContexts, EmjEventId.TaskStarted, (void*)0x4321);
        Module1.OnTaskStarted(holder, bridge);
        Assert.Equal((long)holder, s_holder);
        Assert.Equal(0x4321L, s_context);

        // Cleared first so a leftover value from the TaskStarted call cannot pass the check that
        // the unregistered TaskFailed event calls nothing.
        s_holder = 0;
        Assert.False(Module1.TryRaiseTaskEvent(bridge, holder, EmjEventId.TaskFailed));
        Module1.OnTaskFailed(holder, bridge);
        Assert.Equal(0L, s_holder);
    }

    [Fact]
    public void DesktopServerTrampolinesRaiseTheirOwnEvents()
    {
        CmjDesktopServerBridge* bridge = (CmjDesktopServerBridge*)Module1.@new((uint)sizeof(CmjDesktopServerBridge));
        CmjCliObjectHolder* holder = (CmjCliObjectHolder*)Module1.@new(12u);
        CmjCliObjectHolder* args = (CmjCliObjectHolder*)Module1.@new(12u);
        Register(&bridge->EventHandlers, &bridge->EventContexts, EmjEventId.CheckFiles, (void*)7);
        Register(&bridge->EventHandlers, &bridge->EventContexts, EmjEventId.ShowGotoResource, (void*)8);

        // No handler is registered for this event, so the check expects s_holder to stay zero.
        Module1.OnGetProductLicense(holder, bridge);
        Assert.Equal(0L, s_holder);
        Module1.OnCheckFiles(holder, bridge);
        Assert.Equal((long)holder, s_holder);
        Assert.Equal(7L, s_context);
        // This trampoline passes its second argument, args, to the handler instead of the holder.
        Module1.OnShowGotoResource(holder, args, bridge);
        Assert.Equal((long)args, s_holder);
        Assert.Equal(8L, s_context);
    }

    [Fact]
    public void HasAccessTokenTellsWhetherTheTokenIsSet()
    {
        CmjDesktopServerBridge* bridge = (CmjDesktopServerBridge*)Module1.@new((uint)sizeof(CmjDesktopServerBridge));
        Assert.False(Module1.HasAccessToken(bridge));
        Module1.SetString(Module1.GetAccessToken(bridge), "token");
        Assert.True(Module1.HasAccessToken(bridge));
    }
}

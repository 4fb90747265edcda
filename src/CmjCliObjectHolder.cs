using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

/// <summary>
/// gcroot slot of a CancellationTokenSource: the 4-byte IntPtr form of a GCHandle.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 4)]
struct gcroot_CancellationTokenSource
{
    private Int32 m_handle;
};

/// <summary>
/// gcroot slot of a Task.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 4)]
struct gcroot_Task
{
    private Int32 m_handle;
};

/// <summary>
/// gcroot slot of any managed object.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 4)]
struct gcroot_Object
{
    private Int32 m_handle;
};

/// <summary>
/// Native holder of a managed object: the gcroot at +4, and at +8 the flag that it owns its target.
/// </summary>
[StructLayout(LayoutKind.Explicit, Size = 12), NativeCppClass]
struct CmjCliObjectHolder
{
    [FieldOffset(4)]
    internal gcroot_Object Root;
};

/// <summary>
/// Keeps an owning holder pointer at +4.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 8), NativeCppClass]
struct CmjCliObjectBridge
{
    private Int64 m_nativeData;
};

[StructLayout(LayoutKind.Sequential, Size = 1), NativeCppClass]
struct CmjCliUtilities
{
    private Byte m_nativeData;
};

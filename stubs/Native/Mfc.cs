// Stand-in for the MFC declarations and exception functions that the native module links:
// AfxThrowMemoryException and AfxThrowOleException raise managed exceptions a caller can catch by
// type; CObject, CRuntimeClass, CArchive and CDumpContext are opaque layouts.
using System;
using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Sequential, Size = 4)]
internal struct CObject
{
    private int m_vtable;
}

[StructLayout(LayoutKind.Sequential, Size = 24)]
internal struct CRuntimeClass
{
    private int m_lpszClassName;
    internal int m_nObjectSize;
}

[StructLayout(LayoutKind.Sequential, Size = 4)]
internal struct CArchive
{
    private int m_nativeData;
}

[StructLayout(LayoutKind.Sequential, Size = 4)]
internal struct CDumpContext
{
    private int m_nativeData;
}

internal class CMemoryException : Exception
{
    public CMemoryException() : base("out of memory")
    {
    }
}

internal class COleException : Exception
{
    public COleException(int scode) : base("OLE error 0x" + scode.ToString("X8"))
    {
        SCode = scode;
    }

    public int SCode { get; }
}

internal partial class Module1
{
    internal static void AfxThrowMemoryException()
    {
        throw new CMemoryException();
    }

    internal static void AfxThrowOleException(int scode)
    {
        throw new COleException(scode);
    }
}

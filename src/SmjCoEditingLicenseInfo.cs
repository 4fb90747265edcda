/*
 * Declares a 16-byte sequential struct with one 64-bit field.
 */
using System;
using System.Runtime.InteropServices;

/// <summary>
/// Size adds eight bytes after the field.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 16)]
struct SmjCoEditingLicenseInfo
{
    Int64 pta;
}

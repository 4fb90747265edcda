/*
 * Reads optional boolean members from JSON tokens and copies a UTF-8 stream into caller-supplied
 * unmanaged memory as a zero-terminated C string.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Json;

namespace MmWildcatBridge
{
    class JsonUtilities
    {
        public static bool GetBoolValue(JToken token, string name)
        {
            bool val = false;
            var member = token[name];
            // An absent member leaves the result at false.
            if (member != null) val = member.ToObject<bool>();
            return val;
        }
        unsafe public static void Utf8StreamToCString(Stream utf8Stream, sbyte* @string)
        {
            // A null stream writes nothing, not even the terminator.
            if (utf8Stream != null)
            {
                int iStringLen = (int)utf8Stream.Length;
                using (var writer = new UnmanagedMemoryStream((byte*)@string,
                    0, utf8Stream.Length, FileAccess.Write))
                {
                    utf8Stream.CopyTo(writer);
                }
                // The terminator lands one byte past the copied data, so the buffer must hold
                // Length plus one bytes.
                @string[iStringLen] = 0;
            }
        }
    }
}

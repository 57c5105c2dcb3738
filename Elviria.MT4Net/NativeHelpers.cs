using System;
using System.Runtime.InteropServices;

/// <summary>
/// Frees and time conversions for the native records. Memory comes from the manager API's heap,
/// which frees a block only through the form it was allocated with: a single record through
/// Delete, an array through DeleteArray. A pointer into another record or array is not a block of
/// its own, so wrappers over such memory must not free it.
/// </summary>
internal static class NativeHelpers
{
    private static readonly DateTime s_epoch = new DateTime(1970, 1, 1);

    internal unsafe static void Delete(void* ptr)
    {
        MT4.NativeHeap.Free(ptr, false);
    }

    internal unsafe static void DeleteArray(void* ptr)
    {
        MT4.NativeHeap.Free(ptr, true);
    }

    /// <summary>
    /// Native times are seconds since 1970-01-01, taken as they are, without a time zone.
    /// </summary>
    internal static DateTime ToDateTime(int time)
    {
        return s_epoch.AddSeconds(time);
    }

    internal static int ToTime32(DateTime time)
    {
        return WrapperGlobals.ToUnixTime(time);
    }
}

namespace Elviria.MT4Net
{
    /// <summary>
    /// Helpers under the names the record wrappers use; each passes on to NativeHelpers.
    /// </summary>
    public static class Module1
    {
        internal unsafe static void delete(void* ptr) { NativeHelpers.Delete(ptr); }
        internal unsafe static void delete_array(void* ptr) { NativeHelpers.DeleteArray(ptr); }
        internal static DateTime get_datetime(int time) { return NativeHelpers.ToDateTime(time); }
        internal static int set_datetime(DateTime time) { return NativeHelpers.ToTime32(time); }
    }

    public static class API
    {
        internal unsafe static void WrapperDelete(void* ptr) { NativeHelpers.Delete(ptr); }
        internal unsafe static void WrapperDeleteArray(void* ptr) { NativeHelpers.DeleteArray(ptr); }

        /// <summary>
        /// The plugin's parameter array pointer sits after the plugin record; see WrapperGlobals.
        /// </summary>
        internal unsafe static MT4.PluginCfg* WrapperConPluginParam_get_params(MT4.ConPluginParam* ptr)
        {
            return WrapperGlobals.GetPluginParams(ptr);
        }

        internal static DateTime WrapperDailyReport_get_report_time(int time) { return NativeHelpers.ToDateTime(time); }
        internal static int WrapperDailyReport_set_report_time(DateTime time) { return NativeHelpers.ToTime32(time); }
    }

    public static class Common
    {
        internal static DateTime DateTimeFromInt(int time) { return NativeHelpers.ToDateTime(time); }
        internal static int IntFromDateTime(DateTime time) { return NativeHelpers.ToTime32(time); }
        internal unsafe static void delete(void* ptr) { NativeHelpers.Delete(ptr); }
        internal unsafe static void delete_array(void* ptr) { NativeHelpers.DeleteArray(ptr); }
    }

    /// <summary>
    /// The native manager: a version word, then the manager API's interface pointer at byte 4.
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    public unsafe struct CManager
    {
        [FieldOffset(0)] public int version;
        [FieldOffset(4)] public MT4.CManagerInterface* manager;
    }

    /// <summary>
    /// Plugin parameter block: the plugin mode at byte 0.
    /// </summary>
    public struct Param
    {
        public int plugin_mode;
    }

    /// <summary>
    /// Native pumping parameter block; it starts with the GCHandle of the registered handler.
    /// </summary>
    public struct PumpingHandler
    {
        public IntPtr handle;
    }

    /// <summary>
    /// As PumpingHandler, for a PumpingDelegates instance.
    /// </summary>
    public struct PumpingDelegateHandler
    {
        public IntPtr handle;
    }
}

namespace std
{
    /// <summary>
    /// The native string helpers that NativeString calls.
    /// </summary>
    internal static class Module1
    {
        /// <summary>
        /// Native string (24 bytes): a 16-byte buffer, or a heap pointer in its place once the
        /// capacity passes 15, then the length at 16 and the capacity at 20. Frees the heap text when
        /// built is set and leaves an empty string of newSize characters in the buffer.
        /// </summary>
        internal unsafe static void Reset(NativeString* self, bool built, uint newSize)
        {
            byte* s = (byte*)self;
            if (built && *(uint*)(s + 20) > 15)
            {
                byte* text = *(byte**)s;
                Buffer.MemoryCopy(text, s, 16, Math.Min(newSize, 15u));
                Marshal.FreeHGlobal((IntPtr)text);
            }
            *(uint*)(s + 20) = 15;
            *(uint*)(s + 16) = Math.Min(newSize, 15u);
            s[*(uint*)(s + 16)] = 0;
        }

        /// <summary>
        /// Assigns count characters of other from position start to self (the rest of other when
        /// count runs past its end).
        /// </summary>
        internal unsafe static void Assign(NativeString* self, NativeString* other, uint start, uint count)
        {
            byte* o = (byte*)other;
            byte* s = (byte*)self;
            uint length = Math.Min(count, *(uint*)(o + 16) - start);
            byte* from = (*(uint*)(o + 20) > 15 ? *(byte**)o : o) + start;
            byte* to = s;
            if (length > 15)
            {
                to = (byte*)Marshal.AllocHGlobal((int)length + 1);
                *(byte**)s = to;
                *(uint*)(s + 20) = length;
            }
            Buffer.MemoryCopy(from, to, length + 1, length);
            to[length] = 0;
            *(uint*)(s + 16) = length;
        }
    }
}

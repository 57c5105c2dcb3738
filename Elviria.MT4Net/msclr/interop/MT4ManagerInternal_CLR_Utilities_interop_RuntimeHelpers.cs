/*
 * Holds unmanaged string buffers for marshalling and frees them when disposed or finalized. One
 * class owns an ANSI byte buffer released with NativeHelpers.DeleteArray; the other copies a
 * managed string into HGlobal memory as UTF-16, writes the pointer into a caller-supplied slot and
 * frees it with Marshal.FreeHGlobal. Both clear their pointer after freeing.
 */
using System;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;

namespace msclr.interop
{
   internal unsafe class native_ansi_string_context : context_node_base, IDisposable
   {
      private sbyte* _ptr;

      ~native_ansi_string_context()
      {
         Dispose(false);
      }

      private void destruct_instance()
      {
         NativeHelpers.DeleteArray(_ptr);
         _ptr = null;
      }

      /// <summary>
      /// The buffer is freed on both the Dispose and the finalizer path; _ptr is reset, so a second
      /// Dispose call frees nothing.
      /// </summary>
      [HandleProcessCorruptedStateExceptions]
      protected virtual void Dispose(bool disposing)
      {
         destruct_instance();
      }

      public void Dispose()
      {
         Dispose(true);
         GC.SuppressFinalize(this);
      }
   }

   internal unsafe class basic_marshal_sv_to_native_string_context : context_node_base, IDisposable
   {
      private IntPtr _ip;

      /// <summary>
      /// The pointer written to the caller's slot stays valid only until this object is disposed or
      /// finalized; a null string gives IntPtr.Zero, so the slot receives null.
      /// </summary>
      public basic_marshal_sv_to_native_string_context(char** _to_object, string _from_object)
      {
         IntPtr ip = Marshal.StringToHGlobalUni(_from_object);
         _ip = ip;
         *_to_object = (char*)_ip.ToPointer();
      }

      ~basic_marshal_sv_to_native_string_context()
      {
         Dispose(false);
      }

      private void destruct_instance()
      {
         // The zero check skips freeing when the input was null or the buffer was already
         // released, so a repeated Dispose frees nothing.
         if (_ip != IntPtr.Zero)
            Marshal.FreeHGlobal(_ip);
         _ip = IntPtr.Zero;
      }

      [HandleProcessCorruptedStateExceptions]
      protected virtual void Dispose(bool disposing)
      {
         destruct_instance();
      }

      public void Dispose()
      {
         Dispose(true);
         GC.SuppressFinalize(this);
      }
   }
}

/*
 * Supports managed code that hosts native C++ objects. std.NativeString is a 24-byte sequential
 * value type whose copy and destroy helpers work on raw pointers through Module1.
 * CrtImplementationDetails holds exception types plus ModuleUninitializer, a single Stack of
 * EventHandlers. AddHandler pushes handlers into it, and when DomainUnload or ProcessExit fires,
 * every stored handler runs under one shared lock.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.ConstrainedExecution;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.Security;
using System.Security.Permissions;
using System.Threading;

namespace std
{
    /// <summary>
    /// Size = 24 fixes the struct's footprint even though it declares no fields, so the pointer
    /// arithmetic on self stays inside those bytes.
    /// </summary>
    [UnsafeValueType]
    [NativeCppClass]
    [StructLayout(LayoutKind.Sequential, Size = 24)]
    internal struct NativeString
    {
        [SpecialName]
        public unsafe static void CopyConstruct(NativeString* self, NativeString* other)
        {
            *(int*)((byte*)self + 16) = 0;
            *(int*)((byte*)self + 20) = 0;
            // Reset and Assign run only after the ints at byte offsets 16 and 20 are zeroed. The
            // contents of other are then copied in one Assign call.
            Module1.Reset(self, false, 0u);
            Module1.Assign(self, other, 0u, uint.MaxValue);
        }

        [SpecialName]
        public unsafe static void Destruct(NativeString* self)
        {
            // Passes true to Reset, where CopyConstruct passes false, and makes no other call.
            Module1.Reset(self, true, 0u);
        }
    }
}
namespace CrtImplementationDetails
{
    /// <summary>
    /// This type is named Exception inside this namespace, so every base reference here spells out
    /// System.Exception.
    /// </summary>
    [Serializable]
    internal class Exception : System.Exception
    {
        /// <summary>
        /// The serializer uses this protected constructor to rebuild instances of this
        /// [Serializable] type.
        /// </summary>
        protected Exception(SerializationInfo info, StreamingContext context)
            : base(info, context) { }

        public Exception(string message, System.Exception innerException)
            : base(message, innerException) { }

        public Exception(string message)
            : base(message) { }
    }

    /// <summary>
    /// Exception when a C++ module fails to load
    /// </summary>
    [Serializable]
    internal class ModuleLoadException : System.Exception
    {
        /// <summary>Delineates nested exceptions</summary>
        public const string Nested = "A nested exception occurred after the primary " +
                "exception that caused the C++ module to fail to load.\n";

        protected ModuleLoadException(SerializationInfo info, StreamingContext context)
            : base(info, context) { }

        public ModuleLoadException(string message, System.Exception innerException)
            : base(message, innerException) { }

        public ModuleLoadException(string message)
            : base(message) { }
    }

    /// <summary>
    /// Deriving from Stack makes the instance its own handler store. Enumeration visits the most
    /// recently pushed handler first, so handlers run in reverse order of registration.
    /// </summary>
    internal class ModuleUninitializer : Stack
    {
        /// <summary>
        /// One static lock guards both pushing and running handlers, so AddHandler blocks while
        /// SingletonDomainUnload is iterating.
        /// </summary>
        static object @lock = new object();
        internal static ModuleUninitializer _ModuleUninitializer;

        [SecuritySafeCritical]
        internal void AddHandler(EventHandler handler)
        {
            bool lockTaken = false;
            // Monitor.Enter is called inside the try with lockTaken, so the finally block releases
            // the lock only if it was actually acquired.
            RuntimeHelpers.PrepareConstrainedRegions();
            try
            {
                RuntimeHelpers.PrepareConstrainedRegions();
                Monitor.Enter(@lock, ref lockTaken);
                // Prepares the delegate ahead of time for use in a constrained execution region,
                // so it can be invoked during unload.
                RuntimeHelpers.PrepareDelegate(handler);
                Push(handler);
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(@lock);
                }
            }
        }

        [SecurityCritical]
        static ModuleUninitializer()
        {
            // The static constructor builds the single instance before _ModuleUninitializer is
            // first read.
            _ModuleUninitializer = new ModuleUninitializer();
        }

        [SecuritySafeCritical]
        private ModuleUninitializer()
        {
            EventHandler handler = new System.EventHandler(
                    SingletonDomainUnload
            );
            // The same handler is attached to both events. Since the foreach does not pop, stored
            // handlers run again if both events reach this instance.
            AppDomain.CurrentDomain.DomainUnload += handler;
            AppDomain.CurrentDomain.ProcessExit += handler;
        }

        [SecurityCritical]
        [PrePrepareMethod]
        private void SingletonDomainUnload(Object source, EventArgs arguments)
        {
            bool lockTaken = false;
            RuntimeHelpers.PrepareConstrainedRegions();
            try
            {
                RuntimeHelpers.PrepareConstrainedRegions();
                Monitor.Enter(@lock, ref lockTaken);

                // An exception thrown by one handler leaves the loop and skips the handlers after
                // it, while the finally block still releases the lock.
                foreach (EventHandler handler in this)
                {
                    handler(source, arguments);
                }
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(@lock);
                }
            }
        }
    }

    [Serializable]
    internal class OpenMPWithMultipleAppdomainsException : System.Exception
    {
        protected OpenMPWithMultipleAppdomainsException(SerializationInfo info,
                                                        StreamingContext context) :
                base(info, context) { }

        public OpenMPWithMultipleAppdomainsException()
        { }
    }
}

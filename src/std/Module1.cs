/*
 * Declares fixed-size opaque value types that give native memory blocks a managed shape, and a
 * process-wide registry that runs cleanup handlers when the application domain unloads or the
 * process exits. Each block's byte count comes from its StructLayout Size, and its private field
 * only fixes alignment. A few blocks expose static CopyFrom or Destroy helpers that forward to
 * Module1, which copies bytes with Buffer.MemoryCopy or fills them with zeros. ModuleUninitializer
 * is a singleton built by its static constructor, and its AddHandler and unload callback share one
 * lock, so a registration and the unload run never interleave.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using System.Security;

namespace std
{
    /// <summary>
    /// Both helpers take raw pointers and forward to Module1; Destroy overwrites all 40 bytes with
    /// zeros and releases no memory.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 40)] internal struct NativeBlock40A { private long data; [SpecialName] public static unsafe void CopyFrom(NativeBlock40A* target, NativeBlock40A* source) { Module1.CopyNativeBlock40A(target, source); } [SpecialName] public static unsafe void Destroy(NativeBlock40A* target) { Module1.DestroyNativeBlock40A(target); } }
    /// <summary>
    /// These fieldless records expose only CopyFrom and have no Destroy helper.
    /// </summary>
    internal struct NativeRecordA { [SpecialName] public static unsafe void CopyFrom(NativeRecordA* target, NativeRecordA* source) { Module1.CopyNativeRecordA(target, source); } }
    internal struct NativeRecordB { [SpecialName] public static unsafe void CopyFrom(NativeRecordB* target, NativeRecordB* source) { Module1.CopyNativeRecordB(target, source); } }
    internal struct NativeRecordC { [SpecialName] public static unsafe void CopyFrom(NativeRecordC* target, NativeRecordC* source) { Module1.CopyNativeRecordC(target, source); } }

    // tr1
    namespace tr1
    {
        /// <summary>
        /// Each tr1 block is an opaque buffer whose long field is private and never read here, so
        /// only the declared size and the 8-byte alignment matter.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Size = 16)] internal struct NativeBlock16A { private long data; }
        [StructLayout(LayoutKind.Sequential, Size = 16)] internal struct NativeBlock16B { private long data; }
        [StructLayout(LayoutKind.Sequential, Size = 16)] internal struct NativeBlock16C { private long data; }
        [StructLayout(LayoutKind.Sequential, Size = 24)] internal struct NativeBlock24 { private long data; }
    }
    // std
    [StructLayout(LayoutKind.Sequential, Size = 40)] internal struct NativeBlock40B { private long data; }
    [StructLayout(LayoutKind.Sequential, Size = 40)] internal struct NativeBlock40C { private long data; }
    /// <summary>
    /// An 8-byte block is exactly the size of its one long field.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 8)] internal struct NativeBlock8F { private long data; }
    [StructLayout(LayoutKind.Sequential, Size = 32)] internal struct NativeBlock32A { private long data; }
    [StructLayout(LayoutKind.Sequential, Size = 24)] internal struct bad_alloc { private long data; }
    [StructLayout(LayoutKind.Sequential, Size = 40)] internal struct NativeBlock40D { private long data; }
    [StructLayout(LayoutKind.Sequential, Size = 24)] internal struct exception { private long data; }
    [StructLayout(LayoutKind.Sequential, Size = 32)] internal struct NativeBlock32B { private long data; }
    [StructLayout(LayoutKind.Sequential, Size = 32)] internal struct NativeBlock32C { private long data; }
    [StructLayout(LayoutKind.Sequential, Size = 32)] internal struct NativeBlock32D { private long data; }
    [StructLayout(LayoutKind.Sequential, Size = 32)] internal struct NativeBlock32E { private long data; }
    [StructLayout(LayoutKind.Sequential, Size = 32)] internal struct NativeBlock32F { private long data; }
}

namespace CrtImplementationDetails
{
    /// <summary>
    /// Derives from the untyped Stack, so the unload loop casts each entry back to EventHandler;
    /// AddHandler is the only shown path that pushes entries, which keeps that cast valid.
    /// </summary>
    internal class ModuleUninitializer : System.Collections.Stack
    {
        [SecuritySafeCritical]
        internal void AddHandler(EventHandler handler)
        {
            // Starts false because Monitor.Enter sets it to true only once the lock is actually
            // held.
            bool lockTaken = false;
            // Marks the following try as a constrained execution region, so its finally block is
            // prepared in advance and the lock release is not skipped under resource pressure.
            System.Runtime.CompilerServices.RuntimeHelpers.PrepareConstrainedRegions();
            try
            {
                System.Threading.Monitor.Enter(@lock, ref lockTaken);
                // Prepares the handler's target ahead of time, so invoking it later from the
                // unload callback needs no fresh compilation.
                System.Runtime.CompilerServices.RuntimeHelpers.PrepareDelegate(handler);
                // Pushing puts the newest handler on top, and the Stack enumerator yields from the
                // top. Handlers therefore run in reverse order of registration: if A is added and
                // then B, B runs first. A delegate registered twice runs twice.
                Push(handler);
            }
            finally
            {
                // Exits only when Enter succeeded, so a failed acquisition never releases a lock
                // this thread does not own.
                if (lockTaken) System.Threading.Monitor.Exit(@lock);
            }
        }

        [SecurityCritical]
        static ModuleUninitializer()
        {
            // The lock is assigned before the singleton is built, so it exists before the instance
            // constructor subscribes SingletonDomainUnload to any event.
            @lock = new object();
            _ModuleUninitializer = new ModuleUninitializer();
        }

        private static object @lock;
        /// <summary>
        /// The one instance created by the static constructor; the private constructor stops other
        /// code from making more.
        /// </summary>
        internal static ModuleUninitializer _ModuleUninitializer;

        [SecuritySafeCritical]
        private ModuleUninitializer()
        {
            // One delegate is attached to both DomainUnload and ProcessExit, so either event walks
            // the same stack of handlers.
            EventHandler unloadHandler = new EventHandler(SingletonDomainUnload);
            AppDomain.CurrentDomain.DomainUnload += unloadHandler;
            AppDomain.CurrentDomain.ProcessExit += unloadHandler;
        }

        [PrePrepareMethod, SecurityCritical]
        private void SingletonDomainUnload(object source, EventArgs arguments)
        {
            bool lockTaken = false;
            System.Runtime.CompilerServices.RuntimeHelpers.PrepareConstrainedRegions();
            try
            {
                System.Threading.Monitor.Enter(@lock, ref lockTaken);
                // Enumerating does not pop, so the handlers stay in the stack after a run, and a
                // later firing of either event walks them again.
                System.Collections.IEnumerator handlers = GetEnumerator();
                try
                {
                    // Each handler receives the original source and arguments. An exception from
                    // one handler leaves the loop and skips the rest, but it still passes through
                    // both finally blocks, so the lock is released.
                    while (handlers.MoveNext())
                    {
                        ((EventHandler)handlers.Current).Invoke(source, arguments);
                    }
                }
                finally
                {
                    (handlers as IDisposable)?.Dispose();
                }
            }
            finally
            {
                // Mirrors AddHandler: the lock is released only when it was taken, and holding it
                // for the whole loop keeps other threads from registering during the run.
                if (lockTaken) System.Threading.Monitor.Exit(@lock);
            }
        }
    }
}

/// <summary>
/// These sizes are not multiples of 8 but still carry a long field; the field supplies only
/// alignment, and Size is the only source of each byte count.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 31)] internal struct NativeBlock31 { private long data; } [StructLayout(LayoutKind.Sequential, Size = 36)] internal struct NativeBlock36 { private long data; } [StructLayout(LayoutKind.Sequential, Size = 37)] internal struct NativeBlock37 { private long data; }
[StructLayout(LayoutKind.Sequential, Size = 42)] internal struct NativeBlock42 { private long data; } [StructLayout(LayoutKind.Sequential, Size = 43)] internal struct NativeBlock43 { private long data; } [StructLayout(LayoutKind.Sequential, Size = 44)] internal struct NativeBlock44 { private long data; }
[StructLayout(LayoutKind.Sequential, Size = 45)] internal struct NativeBlock45 { private long data; } [StructLayout(LayoutKind.Sequential, Size = 46)] internal struct NativeBlock46 { private long data; } [StructLayout(LayoutKind.Sequential, Size = 55)] internal struct NativeBlock55 { private long data; }
[StructLayout(LayoutKind.Sequential, Size = 60)] internal struct NativeBlock60 { private long data; } [StructLayout(LayoutKind.Sequential, Size = 61)] internal struct NativeBlock61 { private long data; } [StructLayout(LayoutKind.Sequential, Size = 66)] internal struct NativeBlock66 { private long data; }
/// <summary>
/// The 20-byte blocks here and the 12-byte block that follows use an int field, which gives them
/// 4-byte alignment instead of 8.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 67)] internal struct NativeBlock67 { private long data; } [StructLayout(LayoutKind.Sequential, Size = 20)] internal struct NativeBlock20A { private int data; } [StructLayout(LayoutKind.Sequential, Size = 20)] internal struct NativeBlock20B { private int data; }
/// <summary>
/// DwgInfo and FrameInfo are opaque 120- and 792-byte buffers with no readable members.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 12)] internal struct NativeBlock12 { private int data; } [StructLayout(LayoutKind.Sequential, Size = 120)] internal struct DwgInfo { private long data; } [StructLayout(LayoutKind.Sequential, Size = 792)] internal struct FrameInfo { private long data; }
[StructLayout(LayoutKind.Sequential, Size = 4)] internal struct HWND__ { private int data; } [StructLayout(LayoutKind.Sequential, Size = 8)] internal struct ICLRRuntimeHost { private long data; } [StructLayout(LayoutKind.Sequential, Size = 8)] internal struct ICorRuntimeHost { private long data; }
[StructLayout(LayoutKind.Sequential, Size = 8)] internal struct ILinkDetailUI { private long data; } [StructLayout(LayoutKind.Sequential, Size = 8)] internal struct ILinkDetailUIObserver { private long data; } [StructLayout(LayoutKind.Sequential, Size = 8)] internal struct ILoginUI { private long data; }
/// <summary>
/// Each interface-named struct is a single 8-byte slot with no members beyond that private field.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 8)] internal struct IPlotDrawingUI { private long data; } [StructLayout(LayoutKind.Sequential, Size = 8)] internal struct IPlotDrawingUIObserver { private long data; } [StructLayout(LayoutKind.Sequential, Size = 8)] internal struct IUnknown { private long data; }
[StructLayout(LayoutKind.Sequential, Size = 8)] internal struct InitLoadEnv { private long data; } [StructLayout(LayoutKind.Sequential, Size = 80)] internal struct LinkByInfo { private long data; } [StructLayout(LayoutKind.Sequential, Size = 16)] internal struct LinkDetailUIAdapter { private long data; }
[StructLayout(LayoutKind.Sequential, Size = 112)] internal struct LinkInfo { private long data; } [StructLayout(LayoutKind.Sequential, Size = 16)] internal struct LoginUIAdapter { private long data; } [StructLayout(LayoutKind.Sequential, Size = 24)] internal struct PlotDrawingUIAdapter { private long data; }
/// <summary>
/// _GUID and __s_GUID take 16 bytes with an int field, so they align to 4 bytes rather than 8.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 160)] internal struct PlotInfo { private long data; } [StructLayout(LayoutKind.Sequential, Size = 16)] internal struct _EXCEPTION_POINTERS { private long data; } [StructLayout(LayoutKind.Sequential, Size = 16)] internal struct _GUID { private int data; }
[StructLayout(LayoutKind.Sequential, Size = 16)] internal struct __s_GUID { private int data; } [StructLayout(LayoutKind.Sequential, Size = 36)] internal struct _s__CatchableType { private int data; } [StructLayout(LayoutKind.Sequential, Size = 36)] internal struct _s__RTTIBaseClassDescriptor2 { private int data; }
[StructLayout(LayoutKind.Sequential, Size = 20)] internal struct _s__RTTIClassHierarchyDescriptor { private int data; } [StructLayout(LayoutKind.Sequential, Size = 36)] internal struct _s__RTTICompleteObjectLocator2 { private int data; } [StructLayout(LayoutKind.Sequential, Size = 28)] internal struct _s__ThrowInfo { private int data; }
[StructLayout(LayoutKind.Sequential, Size = 8)] internal struct NativeBlock8A { private long data; } [StructLayout(LayoutKind.Sequential, Size = 8)] internal struct NativeBlock8B { private long data; } [StructLayout(LayoutKind.Sequential, Size = 8)] internal struct NativeBlock8C { private long data; }
[StructLayout(LayoutKind.Sequential, Size = 8)] internal struct NativeBlock8D { private long data; } [StructLayout(LayoutKind.Sequential, Size = 8)] internal struct NativeBlock8E { private long data; } [StructLayout(LayoutKind.Sequential, Size = 24)] internal struct type_info { private long data; }

namespace CrtImplementationDetails { [StructLayout(LayoutKind.Sequential, Size = 8)] internal struct LanguageSupport { private long data; } }

/// <summary>
/// Copies and destroys each native block by its declared size.
/// </summary>
internal static unsafe class Module1
{
    /// <summary>
    /// Buffer.MemoryCopy takes the source first and the target second; here it copies sizeof bytes,
    /// 40 for this block. The same value is passed as the destination capacity, so the copy length
    /// never exceeds the space MemoryCopy is told it has.
    /// </summary>
    internal static void CopyNativeBlock40A(std.NativeBlock40A* target, std.NativeBlock40A* source) { Buffer.MemoryCopy(source, target, sizeof(std.NativeBlock40A), sizeof(std.NativeBlock40A)); }
    /// <summary>
    /// Fills the 40 bytes in place with zeros; the block's storage itself stays allocated.
    /// </summary>
    internal static void DestroyNativeBlock40A(std.NativeBlock40A* target) { Unsafe.InitBlock(target, 0, (uint)sizeof(std.NativeBlock40A)); }
    /// <summary>
    /// sizeof yields 1 for these fieldless records, so each copy helper moves a single byte.
    /// </summary>
    internal static void CopyNativeRecordA(std.NativeRecordA* target, std.NativeRecordA* source) { Buffer.MemoryCopy(source, target, sizeof(std.NativeRecordA), sizeof(std.NativeRecordA)); }
    internal static void CopyNativeRecordB(std.NativeRecordB* target, std.NativeRecordB* source) { Buffer.MemoryCopy(source, target, sizeof(std.NativeRecordB), sizeof(std.NativeRecordB)); }
    internal static void CopyNativeRecordC(std.NativeRecordC* target, std.NativeRecordC* source) { Buffer.MemoryCopy(source, target, sizeof(std.NativeRecordC), sizeof(std.NativeRecordC)); }
}

/*
 * Hands PlotEventHandler unmanaged memory as its observer and checks that Dispose leaves that
 * memory unchanged, so the caller still frees it.
 */
using System;
using System.Runtime.InteropServices;
using SysalixArxUI;
using Xunit;

public class PlotEventHandlerTests
{
    [Fact]
    public unsafe void DisposeLeavesTheObserverItWasHanded()
    {
        IntPtr observer = Marshal.AllocHGlobal(sizeof(IPlotDrawingUIObserver));
        try
        {
            // A known pattern is written first so that any write by Dispose into the observer
            // would show in the read-back.
            Marshal.WriteInt64(observer, 0x0123456789ABCDEF);
            var handler = new PlotEventHandler();
            Assert.IsAssignableFrom<PlotUIObserver>(handler);
            handler.SetObserver((IPlotDrawingUIObserver*)observer);
            handler.Dispose();
            Assert.Equal(0x0123456789ABCDEF, Marshal.ReadInt64(observer));
        }
        finally
        {
            // The caller frees the block in every case, including a failed assert.
            Marshal.FreeHGlobal(observer);
        }
    }
}

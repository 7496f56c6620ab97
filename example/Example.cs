// Does the CAD host's part: hands the plug-in a native observer, registers its cleanup for
// process exit, and copies and destroys a native block filled from the command-line argument.
using System;
using System.Runtime.InteropServices;
using System.Text;

unsafe
{
    var handler = new PlotEventHandler();
    IntPtr observer = Marshal.AllocHGlobal(sizeof(IPlotDrawingUIObserver));
    handler.SetObserver((IPlotDrawingUIObserver*)observer);
    CrtImplementationDetails.ModuleUninitializer._ModuleUninitializer.AddHandler((source, arguments) =>
    {
        handler.Dispose();
        Marshal.FreeHGlobal(observer);
        Console.WriteLine("cleanup ran at exit");
    });

    std.NativeBlock40A block = default, copy;
    byte[] text = Encoding.UTF8.GetBytes(args.Length > 0 ? args[0] : "");
    Marshal.Copy(text, 0, (IntPtr)(&block), Math.Min(text.Length, sizeof(std.NativeBlock40A)));
    std.NativeBlock40A.CopyFrom(&copy, &block);
    Console.WriteLine("copy:      " + Convert.ToHexString(new ReadOnlySpan<byte>(&copy, sizeof(std.NativeBlock40A))));
    std.NativeBlock40A.Destroy(&copy);
    Console.WriteLine("destroyed: " + Convert.ToHexString(new ReadOnlySpan<byte>(&copy, sizeof(std.NativeBlock40A))));
}

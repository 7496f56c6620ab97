/*
 * Checks, by calling the private unload method through reflection on the shared singleton, that
 * registered exit handlers run newest first and that a throwing handler stops the run. Handlers
 * from each test stay on the singleton and run again at the test process's exit.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using CrtImplementationDetails;
using Xunit;

public class ModuleUninitializerTests
{
    // Runs the handler that ModuleUninitializer's constructor hooks to the exit events.
    private static void RunUnloadHandler()
    {
        // Invoke wraps any exception a handler throws in TargetInvocationException, which the
        // second test unwraps.
        typeof(ModuleUninitializer)
            .GetMethod("SingletonDomainUnload", BindingFlags.NonPublic | BindingFlags.Instance)!
            .Invoke(ModuleUninitializer._ModuleUninitializer, new object[] { null, EventArgs.Empty });
    }

    [Fact]
    public void UnloadRunsEveryHandlerLastAddedFirst()
    {
        var ran = new List<string>();
        ModuleUninitializer._ModuleUninitializer.AddHandler((s, e) => ran.Add("first"));
        ModuleUninitializer._ModuleUninitializer.AddHandler((s, e) => ran.Add("second"));
        RunUnloadHandler();
        // Only the first two entries are compared, since handlers added earlier by other tests run
        // after these.
        Assert.Equal(new[] { "second", "first" }, ran.GetRange(0, 2));
    }

    [Fact]
    public void ThrowingHandlerStopsTheRestAndReleasesTheLock()
    {
        bool laterRan = false, thrown = false;
        ModuleUninitializer._ModuleUninitializer.AddHandler((s, e) => laterRan = true);
        // Throws only once, so the run at the test process's exit goes through.
        ModuleUninitializer._ModuleUninitializer.AddHandler((s, e) =>
        {
            if (!thrown) { thrown = true; throw new InvalidOperationException(); }
        });
        var error = Assert.Throws<TargetInvocationException>(RunUnloadHandler);
        Assert.IsType<InvalidOperationException>(error.InnerException);
        // This handler was added before the throwing one, so it would run after it; false shows
        // the throw ended the run.
        Assert.False(laterRan);
        // This call completing is what the test takes as proof that the failed unload released its
        // lock.
        ModuleUninitializer._ModuleUninitializer.AddHandler((s, e) => { });
    }
}

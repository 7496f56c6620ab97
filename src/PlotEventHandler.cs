/*
 * Holds a raw pointer to a native plot-drawing observer, null until SetObserver stores one, and
 * implements the dispose pattern.
 */
using SysalixArxUI;
using System;

internal class PlotEventHandler : PlotUIObserver, IDisposable
{
    private unsafe IPlotDrawingUIObserver* m_pObserver;

    public unsafe PlotEventHandler()
    {
        m_pObserver = null;
    }

    public unsafe void SetObserver(IPlotDrawingUIObserver* pObserver)
    {
        // Replaces any earlier pointer without releasing it.
        m_pObserver = pObserver;
    }

    protected virtual void Dispose(bool disposing)
    {
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }
}

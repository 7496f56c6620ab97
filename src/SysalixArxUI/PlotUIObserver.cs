namespace SysalixArxUI
{
    /// <summary>
    /// Base class of the plot dialog's observers.
    /// </summary>
    public abstract class PlotUIObserver
    {
    }
}

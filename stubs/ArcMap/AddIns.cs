// Stand-in for ArcGIS Desktop's ESRI.ArcGIS.Desktop.AddIns types: only the members BNClassify
// calls, plus the internal entry points through which the stand-in host drives them.
using System;

namespace ESRI.ArcGIS.Desktop.AddIns
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class StartupObjectAttribute : Attribute
    {
    }

    public abstract class AddInEntryPoint
    {
        protected virtual bool Initialize(object hook) { return true; }
        protected virtual void Shutdown() { }

        internal bool HostInitialize(object hook) { return Initialize(hook); }
        internal void HostShutdown() { Shutdown(); }
    }

    public abstract class Button
    {
        protected virtual void OnClick() { }
        protected virtual void OnUpdate() { }

        internal void HostClick() { OnClick(); }
    }

    public abstract class DockableWindow
    {
        protected object Hook { get; private set; }

        protected virtual IntPtr OnCreateChild() { return IntPtr.Zero; }

        internal IntPtr HostCreateChild(object hook)
        {
            Hook = hook;
            return OnCreateChild();
        }

        protected virtual void Dispose(bool disposing) { }
    }
}

using ESRI.ArcGIS.Desktop.AddIns;
using System.Collections.Generic;

namespace BNClassify.Internal
{
    [System.Diagnostics.DebuggerNonUserCode]
    [StartupObject()]
    public sealed class AddInStartupObject : AddInEntryPoint
    {
        #region Member Variables
        private static AddInStartupObject _sAddInHostManager;
        private List<object> m_addinHooks = null;
        #endregion

        #region Constructors
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public AddInStartupObject()
        {
        }
        #endregion

        #region Overridden Class Methods
        /// <summary>
        /// This method is called once per ArcGIS session by ArcMap. It allows your AddIn to initialize itself inside the host application 
        /// in a deferred manner.
        /// </summary>
        /// <param name="hook"> This parameter is the ArcGIS application object.</param>
        /// <returns> True if this is the first hook received, otherwise false.</returns>
        [System.Diagnostics.DebuggerNonUserCode]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        protected override bool Initialize(object hook)
        {
            // Only the first instance to initialize becomes the shared host manager. Its
            // constructor leaves m_addinHooks null, so later instances store their hooks in the
            // first instance's list.
            bool bInitialize = (_sAddInHostManager == null);

            if (bInitialize)
            {
                _sAddInHostManager = this;
                m_addinHooks = new List<object>();
                m_addinHooks.Add(hook); //Keep hook
            }
            else
            {
                // A hook that is already held is not added twice.
                if (!_sAddInHostManager.m_addinHooks.Contains(hook))
                    _sAddInHostManager.m_addinHooks.Add(hook);
            }

            // True only for the first hook received in the session.
            return bInitialize;
        }
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        [System.Diagnostics.DebuggerNonUserCode]
        protected override void Shutdown()
        {
            // After this, GetHook returns null until Initialize runs again.
            _sAddInHostManager = null;
            m_addinHooks = null;
        }
        #endregion

        #region Internal Members

        /// <summary>
        /// Returns the first stored hook assignable to T. Returns null when none matches or no
        /// instance is initialized.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCode]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        internal static T GetHook<T>() where T : class
        {
            if (_sAddInHostManager != null)
            {
                foreach (object o in _sAddInHostManager.m_addinHooks)
                {
                    if (o is T)
                        return o as T;
                }
            }
            return default(T);
        }

        public static AddInStartupObject GetThis()
        {
            return _sAddInHostManager;
        }
        #endregion

    }

}

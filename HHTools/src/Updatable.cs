/*
 * Time-throttled update hooks kept in a static registry. Each module adds itself to
 * UpdatableModules on construction, and Dispose or the finalizer removes it. NeedToUpdate returns
 * true once m_UpdateStep ticks have passed and restarts the timer. The content browser module
 * refilters its list at most every half second. The editor module refreshes its layout on every
 * call, guarding against re-entry.
 */
using HHTools.Editors;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using HHTools.Utils;

namespace HHTools
{
    public class UpdatableModule : IDisposable
    {
        public static List<UpdatableModule> UpdatableModules = new List<UpdatableModule>(); 
        protected long m_UpdateStep;
        protected long m_LastTime;

        public UpdatableModule()
        {
            UpdatableModules.Add(this);
        }

        ~UpdatableModule()
        {
            Dispose();
        }

        public void Dispose()
        {
            if (UpdatableModules.Contains(this))
                UpdatableModules.Remove(this);
        }

        public void Reset()
        {
            m_LastTime = DateTime.Now.Ticks;
        }

        public bool NeedToUpdate()
        {
            // m_UpdateStep defaults to zero and m_LastTime starts at zero, so the first call
            // returns true.
            var ret = DateTime.Now.Ticks > m_LastTime + m_UpdateStep;

            if (ret)
                Reset();

            return ret;
        }

        public virtual void UpdateIFN() {}
    }

    public class BaseEditorUpdatableModule : UpdatableModule
    {
        /// <summary>
        /// Blocks re-entry when UpdateLayoutIFN leads back into UpdateIFN.
        /// </summary>
        bool _Updating = false;
        BaseEditor m_Editor;
        public BaseEditorUpdatableModule(BaseEditor bEditor)
        {
            m_Editor = bEditor;
        }
        public override void UpdateIFN()
        {
            if (_Updating)
                return;
            _Updating = true;
            base.UpdateIFN();
            m_Editor.UpdateLayoutIFN();
            _Updating = false;
        }
    }

    public class ContentBrowserUpdatableModule : UpdatableModule
    {
        public ContentBrowserUpdatableModule()
        {
            // Half a second is 5,000,000 ticks.
            m_UpdateStep = TimeSpan.FromSeconds(0.5).Ticks;
        }

        public override void UpdateIFN()
        {
            if (NeedToUpdate())
            {
                base.UpdateIFN();
                ContentBrowser.Instance.ViewModel.FilterContentListIFN();
            }
        }
    }
}

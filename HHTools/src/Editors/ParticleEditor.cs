/*
 * Hosts a particle-effect editor on top of EntityEditor and drives a set of docked tool panels.
 * RegisterTools builds and docks these panels and must run before the node registry or the layer
 * tree are used. Commands toggle or cycle fields on NativeEditor. SendEvent turns incoming build
 * messages into build-report entries and node error states, under a lock on the layer list.
 * UpdateLayoutIFN rebuilds the layer tree when m_ComEditor is marked dirty. OnClosed stops action
 * recording, then shuts down the sub-editors, the updatable module and the pending thread work.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using System.ComponentModel;
using System.IO;
using System.Runtime.CompilerServices;
using HHTools.Utils;
using HHTools.Resources;
using HHTools.Editors;
using System.Windows.Interop;

namespace HHTools.Editors
{
    public class ParticleEditor : EntityEditor
    {
        public BaseEditor_History ToolHistory;
        public ParticleEditor_Fields ToolFields;
        public ParticleEditor_Treeview ToolLayers;
        public ParticleEditor_Properties ToolProperties;
        public ParticleEditor_TraceReport ToolTraceReport;
        public ParticleEditor_BuildReport ToolBuildReport;
        public ParticleEditor_Attributes ToolAttributes;
        /// <summary>
        /// Maps each node's m_Key to its node; it stays null until RegisterTools runs, so
        /// RegisterNode and ReplaceNode need that call first.
        /// </summary>
        public Dictionary<string, ParticleNode> RegisteredNodes;
        public ComEditor m_ComEditor = null;

        /// <summary>
        /// Both commands pass their string argument to OnGenericGTTSetFromString, which targets the
        /// DrawMediumBounds or OptimizationLevel field.
        /// </summary>
        public DelegateCommand<string> SetDrawMediumBoundsMode { get; set; }
        public DelegateCommand<string> SetOptimizationLevel { get; set; }

        public BaseEditorUpdatableModule m_UpdatableModule;
        /// <summary>
        /// Sub-editors added through RegisterSubEditor, without duplicates; they receive rename and
        /// close notifications.
        /// </summary>
        List<DockableEditor> m_SubEditorsList = new List<DockableEditor>();

        public ParticleEditor(HHBaseObject e, bool floating) :
            base(e, floating, "ParticleEditor")
        {
            m_UpdatableModule = new BaseEditorUpdatableModule(this);
            SetDrawMediumBoundsMode = new DelegateCommand<string>(OnSetDrawMediumBoundsMode);
            SetOptimizationLevel = new DelegateCommand<string>(OnSetOptimizationLevel);

            // Copies the project's localization settings into the native editor's fields when the
            // editor is constructed.
            NativeEditor["EnableLocalizePages"].Value = Editor.m_ProjectSettings.EnableLocalizePages;
            NativeEditor["DefaultLocalizePages"].Value = Editor.m_ProjectSettings.DefaultLocalizePages;
        }

        public override void UpdateLayoutIFN()
        {
            base.UpdateLayoutIFN();
            // Rebuilds only when the COM-side editor flagged a change: it snapshots the selection,
            // clears it, rebuilds the flattened items, then reselects the snapshot.
            if (m_ComEditor.IsDirty)
            {
                List<AbstractNode> prevSelectedItems = ToolLayers.CurrentSelectedItems();
                ToolLayers._Layers.UnselectAll();
                ToolLayers.RebuildFlattenItems();
                foreach (AbstractNode item in prevSelectedItems)
                {
                    // A previous item is reselected if it is not destroyed, or if
                    // IsAttachedBODestroyingDestroyed returns true for it.
                    if (!item.IsDestroyed || item.IsAttachedBODestroyingDestroyed())
                        item.IsSelected = true;
                }

                // Cleared after the rebuild so later layout passes skip it until the flag is set
                // again.
                m_ComEditor.IsDirty = false;
            }
        }

        public override string EditorTitle()
        {
            return "Effect Editor";
        }

        public override void OnProcessRenameFile(string oldFilePath, string newFilePath)
        {
            // Forwards the old and new paths to every registered sub-editor so each can update its
            // key.
            foreach (DockableEditor de in m_SubEditorsList)
            {
                de.UpdateKey(oldFilePath, newFilePath);
            }
        }

        public override void RegisterCommands(FrameworkElement ctrl)
        {
            base.RegisterCommands(ctrl);

            RegisterCommand("ResetFX", ctrl, new ExecutedRoutedEventHandler(OnResetFX));
            RegisterCommand("HideAll", ctrl, new ExecutedRoutedEventHandler(OnHideAllSpawners));
            RegisterCommand("HideAllExceptSelected", ctrl, new ExecutedRoutedEventHandler(OnHideAllExceptSelectedSpawner));
            RegisterCommand("ShowGrid", ctrl, new ExecutedRoutedEventHandler(OnShowGrid));
            RegisterCommand("ShowBounds", ctrl, new ExecutedRoutedEventHandler(OnChangeModeShowBounds));
            RegisterCommand("ShowBoundsReverse", ctrl, new ExecutedRoutedEventHandler(OnChangeModeShowBoundsReverse));
        }

        public override void OnGameLoaded()
        {
            base.OnGameLoaded();

            // The base handler runs first, then the attribute and layer panels get the
            // notification, then the opened-effect counter is incremented.
            ToolAttributes.OnGameLoaded();
            ToolLayers.OnGameLoaded();

            Editor.WebStatsTool.IncrementOpenedFX();
        }

        public void OnHideAllSpawners(object s, ExecutedRoutedEventArgs e)
        {
            ParticleEffect PE = ToolLayers.m_ParticleEffect;
            // IsAllLayersVisible is nullable, since a bool? is assigned to it below, so a null
            // value stays null under negation.
            PE.IsAllLayersVisible = !ToolLayers.m_ParticleEffect.IsAllLayersVisible;
        }

        public bool OnHideAllExceptSelectedSpawnerIFP(AbstractNode node)
        {
            // Returns false and does nothing if the node is null or a visibility change is already
            // in progress; the flag blocks nested calls made during the change.
            if (!IsVisibilityChanging && node != null)
            {
                IsVisibilityChanging = true;
                bool? vis = node.IsVisible;
                // All layers take the node's current visibility, then the node is flipped. For a
                // visible node, all layers become visible and the node is hidden. For a hidden or
                // mixed (null) node, all layers are hidden and the node is shown.
                ToolLayers.m_ParticleEffect.IsAllLayersVisible = vis;
                if (vis == null || vis == false)
                {
                    node.IsVisible = true;
                }
                else
                {
                    node.IsVisible = false;
                }
                IsVisibilityChanging = false;

                return true;
            }
            return false;
        }
        public bool IsVisibilityChanging;
        public void OnHideAllExceptSelectedSpawner(object s, ExecutedRoutedEventArgs e)
        {
            // Acts only on the tree's current node, and only while it is still selected.
            if (ToolLayers.m_CurrentNode != null && ToolLayers.m_CurrentNode.IsSelected)
            {
                OnHideAllExceptSelectedSpawnerIFP(ToolLayers.m_CurrentNode);
            }
        }

        public void OnShowGrid(object s, ExecutedRoutedEventArgs e)
        {
            HHBaseObjectField HBOF = NativeEditor["ShowGrid"];
            HBOF.Value = !NativeEditor["ShowGrid"].Value;
        }

        public void OnChangeModeShowBounds(object s, ExecutedRoutedEventArgs e)
        {
            HHBaseObjectField HBOF = NativeEditor["DrawMediumBounds"];
            // Steps forward through modes 0 to 4 and wraps; for example 4 + 1 = 5, and 5 % 5 = 0.
            HBOF.Value = (HBOF.Value + 1) % 5;
        }

        public void OnChangeModeShowBoundsReverse(object s, ExecutedRoutedEventArgs e)
        {
            HHBaseObjectField HBOF = NativeEditor["DrawMediumBounds"];
            // Steps backward and wraps: 0 becomes 4, and 3 becomes 2.
            HBOF.Value = HBOF.Value != 0 ? HBOF.Value - 1 : 4;
        }

        public void OnResetFX(object s, ExecutedRoutedEventArgs e)
        {
            NativeEditor["Reset"].Value = true;
        }

        void DeleteObjectList(List<HHBaseObject> objs)
        {
            foreach (HHBaseObject hbo in objs)
            {
                hbo.Delete();
            }
        }

        void CleanFile()
        {
            // Deletes every object cached in the effect's file that is not the effect, the
            // editable resource, the attribute list, or an object connected to one of them.
            HHBaseObject FX = NativeEditor;
            if (FX != null)
            {
                List<HHBaseObject> CachedCopy = FX.File.CachedObjects;
                List<HHBaseObject> ConnexObjs = HHBaseObjectManager.Instance.GetConnectedObjects(FX);
                HHBaseObject attrList = ToolLayers.m_ParticleEffect.AttributeList;
                ConnexObjs.AddRange(HHBaseObjectManager.Instance.GetConnectedObjects(EditableResource));
                ConnexObjs.Add(EditableResource);
                ConnexObjs.AddRange(HHBaseObjectManager.Instance.GetConnectedObjects(FX));
                ConnexObjs.Add(FX);
                if (attrList != null)
                {
                    ConnexObjs.AddRange(HHBaseObjectManager.Instance.GetConnectedObjects(attrList));
                    ConnexObjs.Add(attrList);
                }
                // The filter is materialized into a list before any deletion, so Delete calls do
                // not interleave with the enumeration of the cached list.
                List<HHBaseObject> objsToDelete = CachedCopy.Where(f => !ConnexObjs.Contains(f)).ToList();
                DeleteObjectList(objsToDelete);
            }
        }

        public void OnSetDrawMediumBoundsMode(string mode)
        {
            OnGenericGTTSetFromString(mode, NativeEditor["DrawMediumBounds"]);
        }

        public void OnSetOptimizationLevel(string mode)
        {
            OnGenericGTTSetFromString(mode, NativeEditor["OptimizationLevel"]);
        }

        public override void OnLoaded()
        {
        }

        public void ResetAttributesValues()
        {
            ToolAttributes.FillAttributeListFromObjects();
        }

        /// <summary>
        /// These values are compared with SEventMessage.MsgTypeID in SendEvent. Only Error and
        /// Warning change the report level; Begin, Info, End and unknown IDs are reported as Info.
        /// </summary>
        public enum EBuildReportEventType
        {
            BuildReportEventType_Begin = 1,
            BuildReportEventType_Info = 2,
            BuildReportEventType_Warning = 3,
            BuildReportEventType_Error = 4,
            BuildReportEventType_End = 5,
        }

        public override void RegisterTools()
        {
            RegisteredNodes = new Dictionary<string, ParticleNode>();

            base.RegisterTools();
            // The toolbar path is built from the application directory.
            AddToolbar(AppSettings.ApplicationDirectory + "/Editor/WPF/ParticleEditor/Toolbar.xaml");

            ToolHistory = new BaseEditor_History(this);
            ToolFields = new ParticleEditor_Fields(this);
            ToolLayers = new ParticleEditor_Treeview(this);
            ToolProperties = new ParticleEditor_Properties(this);
            ToolTraceReport = new ParticleEditor_TraceReport(this);
            ToolBuildReport = new ParticleEditor_BuildReport(this);
            ToolAttributes = new ParticleEditor_Attributes(this);

            // The history panel docks left, the tree, properties and attributes panels dock right,
            // and the two report panels dock at the bottom.
            m_FloatingEditor.RegisterDockWindow(ToolHistory, HHDock.eDockSide.Left);
            m_FloatingEditor.RegisterDockWindow(ToolLayers, HHDock.eDockSide.Right);
            m_FloatingEditor.RegisterDockWindow(ToolProperties, HHDock.eDockSide.Right);
            m_FloatingEditor.RegisterDockWindow(ToolAttributes, HHDock.eDockSide.Right);
            m_FloatingEditor.RegisterDockWindow(ToolTraceReport, HHDock.eDockSide.Bottom);
            m_FloatingEditor.RegisterDockWindow(ToolBuildReport, HHDock.eDockSide.Bottom);

            // Each panel is closed right after it is registered.
            ToolHistory.Close();
            ToolLayers.Close();
            ToolProperties.Close();
            ToolTraceReport.Close();
            ToolBuildReport.Close();
            ToolAttributes.Close();
        }

        public override void OnClosed()
        {
            // Action recording stops before the base close and the sub-editor teardown.
            NativeEditor.File.ActionManager.StopRecord();

            base.OnClosed();

            foreach (DockableEditor de in m_SubEditorsList)
            {
                de.OnClosed();
            }
            m_SubEditorsList.Clear();

            m_UpdatableModule.Dispose();
            m_UpdatableModule = null;

            // Last, the UI dispatcher is run and the call blocks until the PK thread's queued
            // tasks finish.
            DispatcherHelper.UIThread.Run(true);
            DispatcherHelper.PKThread.WaitEndOfTasks();
        }

        public override void SendEvent(CustomUIDispatcher.SEventDeclaration decl)
        {
            // Locking the layer list keeps it from changing while nodes are cleared and notified.
            lock (ToolLayers.m_LayerList)
            {
                List<AbstractNode> Layers = ToolLayers.m_LayerList;

                // The report and every node's invalid state are cleared first, so each event
                // rebuilds the report only from its own messages.
                ToolBuildReport.ClearReport();
                foreach (AbstractNode node in Layers)
                {
                    node.ClearInvalidState();
                }

                ToolFields.SetCurrentFields(ToolFields.m_CurrentDescriptor);

                foreach (CustomUIDispatcher.SEventMessage m in decl.Messages)
                {

                    BuildReportData.ELevel lvl = BuildReportData.ELevel.Info;
                    if (m.MsgTypeID == (uint)EBuildReportEventType.BuildReportEventType_Error)
                        lvl = BuildReportData.ELevel.Error;
                    else if (m.MsgTypeID == (uint)EBuildReportEventType.BuildReportEventType_Warning)
                        lvl = BuildReportData.ELevel.Warning;

                    HHBaseObject obj = m.GetObject();

                    foreach (AbstractNode node in Layers)
                    {
                        // Every layer node receives every message's object and level, and each
                        // node decides whether the message concerns it.
                        node.NotifyInvalidationNode(obj, lvl);
                    }

                    BuildReportData brd = null;
                    // Messages with no object always create a new entry; messages for an object
                    // that already has an entry are merged into that entry.
                    if (obj != null)
                        brd = ToolBuildReport.BuildReportDataFromObjectIFP(obj);
                    if (brd == null)
                    {
                        brd = new BuildReportData(ToolLayers, lvl, obj, m.Message);
                        ToolBuildReport.AddBuildReportData(brd);
                    }
                    else
                    {
                        // Merging appends the message on a new line. The entry's level is raised
                        // only when the new level compares higher in ELevel's order, so an
                        // existing entry is never downgraded.
                        brd.Description += "\n" + m.Message;
                        if (lvl > brd.Level)
                            brd.Level = lvl;
                    }
                }
                ToolBuildReport.Refresh();
            }
        }

        public void RegisterSubEditor(DockableEditor ed)
        {
            // Registering the same editor twice has no effect.
            if (!m_SubEditorsList.Contains(ed))
            {
                m_SubEditorsList.Add(ed);
            }
        }

        public void RegisterNode(ParticleNode nd)
        {
            // On a duplicate key, an error box is shown and the existing node is kept; the new
            // node is not registered.
            if (RegisteredNodes.ContainsKey(nd.m_Key))
            {
                MessageBox.Show("Node : " + nd.m_Key + " already exists !", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            RegisteredNodes.Add(nd.m_Key, nd);
        }

        public void ReplaceNode(ParticleNode nd, string newGUID)
        {
            // Any node already stored under newGUID is dropped and the entry under nd's old key is
            // removed, then nd is re-added under newGUID. For example, if nd has key "A" and
            // another node holds "B", calling ReplaceNode(nd, "B") leaves only nd under "B".
            if (RegisteredNodes.ContainsKey(newGUID))
                RegisteredNodes.Remove(newGUID);
            if (RegisteredNodes.ContainsKey(nd.m_Key))
                RegisteredNodes.Remove(nd.m_Key);
            nd.m_Key = newGUID;
            RegisteredNodes.Add(nd.m_Key, nd);
        }
    }
}

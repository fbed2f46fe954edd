/*
 * Editor for a material proxy list resource. When it registers tools, it reads the proxy links and
 * marks itself invalid if there are none, returning before any base registration or tool creation.
 * Otherwise it makes sure the native editor's selected proxy is one of the links, then runs the
 * base registration. After that it builds a parameters tool and a materials tool from the native
 * editor, docks both at the bottom, and calls Close on each.
 */
using System;
using System.Collections.Generic;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;

using HHDock;

namespace HHTools.Editors
{
    public class MaterialProxyEditor : BaseEditor
    {
        public HHBaseObject MaterialProxyList { get; set; }

        public MaterialProxyEditorTools_Parameters ToolVectorParameters;
        public MaterialProxyEditorTools_Materials ToolMaterial;
        /// <summary>
        /// Set by RegisterTools: false when the proxy list is empty, otherwise true.
        /// </summary>
        public Boolean IsValid;

        public MaterialProxyEditor(HHBaseObject e, bool floating) :  base(e, floating, "MaterialProxyEditor")
        {
        }

        public override String EditorTitle()
        {
            return "MaterialProxyEditor";
        }

        public override void RegisterTools()
        {
            MaterialProxyList = EditableResource;
            List<HHBaseObjectLink> Proxies = MaterialProxyList["MaterialProxyList"].Value;
            HHBaseObjectLink SelectedProxy = NativeEditor["SelectedMaterialProxy"].Value;
            if (Proxies.Count == 0)
            {
                IsValid = false;
                return;
            }
            else
            {
                IsValid = true;
            }
            // If the stored selection is not in the list, for example it is unset or points to a
            // removed link, it falls back to the first proxy. With three proxies, that is
            // Proxies[0].
            if (Proxies.Contains(SelectedProxy) == false) //first time edition
            {
                NativeEditor["SelectedMaterialProxy"].Value = Proxies[0];
            }

            base.RegisterTools();

            if (IsValid == false)
            {
                return;
            }

            //Tools definitions.

            ToolVectorParameters = new MaterialProxyEditorTools_Parameters(NativeEditor);
            // The materials tool also gets the proxy list resource. The parameters tool only gets
            // the native editor.
            ToolMaterial = new MaterialProxyEditorTools_Materials(NativeEditor, MaterialProxyList);

            //Tools registration.

            m_FloatingEditor.RegisterDockWindow(ToolVectorParameters, eDockSide.Bottom);
            m_FloatingEditor.RegisterDockWindow(ToolMaterial, eDockSide.Bottom);
            // Both tools are docked before Close is called on them.
            ToolVectorParameters.Close();
            ToolMaterial.Close();
        }
    }
}

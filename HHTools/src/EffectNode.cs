using System;

namespace HHTools
{
    namespace Data
    {
        using Editors;
        using Resources;
        using System.Windows;

        class EffectNode : SceneLayers3D
        {
            #region EffectNode Constructor

            /// <summary>
            /// Default constructor
            /// </summary>
            public EffectNode(HHBaseObject o, ComEditor cEd, BackdropNode parent) : base(o, cEd, parent)
            {
                // Names the field CopyFields and SelfInsert read and write for the effect key.
                TargetFieldName = "ResourceEffect";
                ResourceType = new ResourceType_ParticleEffect(true);
            }

            #endregion

            #region Methods

            /// <summary>
            /// The effect key is copied first, so base.CopyFields runs after this layer already
            /// holds the source's effect.
            /// </summary>
            public override void CopyFields(BackdropNode node)
            {
                // We copy specific parts before calling the base copy.
                BaseObject["ResourceEffect"].Value = node.BaseObject["ResourceEffect"].Value;
                base.CopyFields(node);
            }

            #endregion

            #region EffectNode Static

            /// <summary>
            /// Builds a new effect object and adds a link to it at the end of the parent's child
            /// list. If creation fails the list is still assigned back, unchanged.
            /// </summary>
            public static void SelfInsert(BackdropFolder parent, ContentBrowserItem src)
            {
                // We create a new object.
                HHBaseObject newObj = AsyncBaseObjectResult.WaitingNewBaseObject(parent.m_Editor.m_NativeEditor.File, "CNEdEditorBackdrop_Effect", null, new System.Windows.Point(0.0, 0.0));

                // Get the list for the parent object.
                HHBaseObjectArrayLink list = parent.BaseObject[parent.ChildListFieldName].Value as HHBaseObjectArrayLink;
                // Get the file key for the selected effect.
                string resFilePath = src.FullKey.Replace('\\', '/');
                // Get the removal string.
                string unwantedKey = Editor.StartupPack.ToLower().Replace('\\', '/').TrimEnd('/');
                // Evaluate the string.
                if (resFilePath.ToLower().Contains(unwantedKey))
                    resFilePath = resFilePath.Substring(unwantedKey.Length + 1);

                // so we can add into the current array list.
                if (newObj != null)
                {
                    // Create a new link.
                    HHBaseObjectLink link = new HHBaseObjectLink(newObj.FullName);
                    // We assign the effect key to the newly created object.
                    newObj["ResourceEffect"].Value = resFilePath;

                    // We add the link into the list.
                    list.Add(link);
                }

                // Re-assign the list.
                parent.BaseObject[parent.ChildListFieldName].Value = list;
            }
            #endregion
        }
    }
}

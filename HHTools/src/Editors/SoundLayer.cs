/*
 * Tree node for a sound action in a particle effect, shown as a track that starts at its "Delay"
 * value and has zero duration. Visibility is backed by the "VisibleInEditor" field: the
 * constructor subscribes UpdateVisibility to it and OnDispose removes that subscription. Setting
 * visibility writes the field inside a transaction, unless holding Ctrl turns the action into
 * hiding everything except this layer. Deletion goes through DeleteSoundAction.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using HHActions;
using HHTools;
using HHTools.Utils;

namespace HHTools.Editors
{
    public class SoundLayer : ParticleNode
    {
        public ParticleEffect ParticleEffect;

        protected override Brush GetDefaultBackgroundColor()
        {
            return (Brush)new BrushConverter().ConvertFromString("#FF1414F0");
        }

        public SoundLayer(ParticleEditor b, ParticleNode parent, ParticleEffect ps, HHBaseObject l) : base(b, parent, l)
        {
            IsDraggable = true;
            ParticleEffect = ps;

            HHBaseObjectField fField = this.BaseObject["VisibleInEditor"];
            fField.Notifiers += this.UpdateVisibility;
        }

        public override void OnDispose()
        {
            HHBaseObjectField fField = this.BaseObject["VisibleInEditor"];
            fField.Notifiers -= this.UpdateVisibility;

            base.OnDispose();
        }

        public override void GoToWiki()
        {
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("http://wiki.example/index.php/CActionFactorySound") { UseShellExecute = true });
        }
      
        public override bool HasVisibility { get { return true; } }

        /// <summary>
        /// Notifies the parent before itself, so the parent's state can reflect this layer's
        /// change.
        /// </summary>
        public override bool UpdateVisibility(object o)
        {
            ParentNode.UpdateVisibility(o);
            return base.UpdateVisibility(o);
        }

        /// <summary>
        /// With LeftCtrl held, the editor is asked to hide all but this layer. If it reports the
        /// request as not handled, the code falls back to writing the field in a "SetVisibility"
        /// transaction.
        /// </summary>
        protected override void OnSetVisibility(bool? visibility)
        {
            bool bHandled = false;
            if (System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.LeftCtrl))
            {
                bHandled = m_Editor.OnHideAllExceptSelectedSpawnerIFP(this);
            }

            if (!bHandled)
            {
                using (new Scope())
                {
                    this.BaseObject.File.ActionManager.CreateAndRegisterGlobalTransaction("SetVisibility", "SetVisibility Node", null);
                    BaseObject["VisibleInEditor"].Value = (bool)visibility;
                    this.BaseObject.File.ActionManager.InvokeEndLastTransaction();
                }
            }
        }

        protected override bool? OnGetVisibility()
        {
            return BaseObject["VisibleInEditor"].Value;
        }

        public override string NodeName()
        {
            return BaseObject.Name;
        }

        /// <summary>
        /// A layer with a Delay of 1.5 reports a track that starts at 1.5 and also ends at 1.5.
        /// </summary>
        public override float _GetDuration()
        {
            return 0;
        }

        public override float _GetStartTime()
        {
            return BaseObject["Delay"].Value;
        }

        public override bool _IsTrack()
        {
            return true;
        }
               
        /// <summary>
        /// Drops are accepted only onto layer-folder nodes as parents and onto layer nodes as
        /// siblings.
        /// </summary>
        public override bool IsTargetNodeCompatibleParent(AbstractNode nd)
        {
            return nd.IsKindOfLayerFolderType();
        }

        public override bool IsTargetNodeCompatibleSibling(AbstractNode nd)
        {
            return nd.IsKindOfLayerType();
        }

        /// <summary>
        /// Sound layers have no child nodes to build.
        /// </summary>
        public override void FillProperties()
        {
        }

        public override void OnDelete()
        {
            DeleteSoundAction.Execute(this);
        }
    }
}

/*
 * Registers particle effects with the editor manager framework. The single Instance lists the
 * "ParticleEffect" type and maps that resource type to itself. Opening a file registers a
 * ParticleEditor backed by "CNEdEditorParticle_Data" data.
 */
using System;

namespace HHTools.Editors
{
    public class ParticleEditorManager : AbstractEditorManager
    {
        public static ParticleEditorManager Instance = new ParticleEditorManager();

        protected ParticleEditorManager() { }

        protected override void RegisterHighLevelResources()
        {
            m_HLResSupportedType.Add("ParticleEffect");
            // m_OpenWith is shared through AbstractEditorManager, not held per manager.
            AbstractEditorManager.m_OpenWith.Add(HHTools.Resources.EResourceType.ParticleEffect, this);
        }

        public override bool OpenHighLevelResource(string filePath)
        {
            return RegisterEditor(filePath, "CNEdEditorParticle_Data", typeof(ParticleEditor));
        }

        public override String Path()
        {
            return "Particles/";
        }
    }
}

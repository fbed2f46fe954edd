/*
 * Backdrop node for a 3D scene layer whose resource field is ResourceAlembic, using the Alembic
 * resource type; copying takes the resource and BuildNormals from the source node before the base
 * copy runs.
 */
using HHTools.Resources;

namespace HHTools.Editors
{
    internal class AlembicNode : SceneLayers3D
    {
        public AlembicNode(HHBaseObject o, ComEditor cEd, BackdropNode parent)
            : base(o, cEd, parent)
        {
            TargetFieldName = "ResourceAlembic";
            ResourceType = new ResourceType_Alembic(true);
        }

        public override void CopyFields(BackdropNode node)
        {
            BaseObject["ResourceAlembic"].Value = node.BaseObject["ResourceAlembic"].Value;
            BaseObject["BuildNormals"].Value = node.BaseObject["BuildNormals"].Value;
            // The base copy runs after the Alembic-specific fields are set.
            base.CopyFields(node);
        }
    }
}

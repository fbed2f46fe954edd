/*
 * 3D scene layer for a light whose settings live in a separate light-factory object linked through
 * LightFactory. On construction, a factory with starting values is created if the link is empty.
 * Copying writes the source factory's fields into this node's factory, creating one if needed, and
 * then relinks it. The property list merges the node's 3D Backdrops fields, the factory's visible
 * fields and the node's Light Properties, in that order. Refreshing properties first tells the
 * native editor which backdrop is selected.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace HHTools.Editors
{
    internal class LightNode : SceneLayers3D
    {
        public LightNode(HHBaseObject o, ComEditor cEd, BackdropNode parent)
            : base(o, cEd, parent)
        {
            // Only a node with no linked factory gets a new one, so a node that already has a
            // factory keeps it.
            if (BaseObject["LightFactory"].Value.BaseObject == null)
            {
                HHBaseObject l = AsyncBaseObjectResult.WaitingNewBaseObject(BaseObject.File, "CNEdEditorLightFactory", null, new Point(0, 0));
                // Creation can return null; the node then stays unlinked and LightDistance keeps
                // its current value.
                if (l != null)
                {
                    l["NearClipPlane"].Value = 100f;
                    l["FarClipPlane"].Value = 1000f;
                    l["Fov"].Value = 30f;
                    l["Magnitude"].Value = 1000f;
                    l["CastsShadows"].Value = false;
                    l["SpotFalloff"].Value = 0.01f;
                    // The link is stored by full name after the defaults are written, and
                    // LightDistance is set to 5 only when a factory was created.
                    BaseObject["LightFactory"].Value = new HHBaseObjectLink(l.FullName);
                    BaseObject["LightDistance"].Value = 5f;
                }
            }
        }

        public override void CopyFields(BackdropNode node)
        {
            // Both links are resolved first. A null source skips the factory fields entirely, but
            // LightDistance and IsCentered are still copied below.
            HHBaseObject source = node.BaseObject["LightFactory"].Value.BaseObject;
            HHBaseObject target = BaseObject["LightFactory"].Value.BaseObject;
            if (source != null)
            {
                // A missing target factory is created here. If that creation also returns null,
                // the factory fields are skipped.
                if (target == null)
                    target = AsyncBaseObjectResult.WaitingNewBaseObject(BaseObject.File, "CNEdEditorLightFactory", null, new Point(0, 0));
                if (target != null)
                {
                    target["NearClipPlane"].Value = source["NearClipPlane"].Value;
                    target["FarClipPlane"].Value = source["FarClipPlane"].Value;
                    target["Fov"].Value = source["Fov"].Value;
                    target["Magnitude"].Value = source["Magnitude"].Value;
                    target["CastsShadows"].Value = source["CastsShadows"].Value;
                    target["SpotFalloff"].Value = source["SpotFalloff"].Value;
                    target["Color"].Value = source["Color"].Value;
                    target["LinearAttenuationCoeff"].Value = source["LinearAttenuationCoeff"].Value;
                    target["QuadraticAttenuationCoeff"].Value = source["QuadraticAttenuationCoeff"].Value;
                    target["HideShadowLimits"].Value = source["HideShadowLimits"].Value;
                    target["DrawSphericalAreaLight"].Value = source["DrawSphericalAreaLight"].Value;
                    target["SphericalAreaLightIntensityDrawCoeff"].Value = source["SphericalAreaLightIntensityDrawCoeff"].Value;
                    target["LightSize"].Value = source["LightSize"].Value;
                    target["LightType"].Value = source["LightType"].Value;
                    target["ShadowMapSize"].Value = source["ShadowMapSize"].Value;
                    target["AspectRatio"].Value = source["AspectRatio"].Value;
                    target["Exposure"].Value = source["Exposure"].Value;
                    target["RenderTarget"].Value = source["RenderTarget"].Value;
                }
            }
            // The link is rewritten whenever a target exists, which attaches a factory created
            // just above.
            if (target != null)
                BaseObject["LightFactory"].Value = new HHBaseObjectLink(target.FullName);
            // Distance and centering live on the node itself, not on the factory, so they are
            // copied separately.
            BaseObject["LightDistance"].Value = node.BaseObject["LightDistance"].Value;
            BaseObject["IsCentered"].Value = node.BaseObject["IsCentered"].Value;
            base.CopyFields(node);
        }

        public override List<PropertyItem> GetProperties()
        {
            // The order of additions sets the display order: backdrop fields, then factory fields,
            // then light properties.
            List<PropertyItem> newFilteredList = BaseObject.PropertyItems.Where(r => r.Category == "3D Backdrops").ToList();

            List<PropertyItem> subList = BaseObject.PropertyItems.Where(r => r.Category == "Internal").ToList();
            HHBaseObject lightFactory = null;
            foreach (PropertyItem p in subList)
            {
                // Stops at the first Internal property named LightFactory and follows its link.
                if (p.DisplayName == "LightFactory")
                {
                    lightFactory = (p.Value as HHBaseObjectLink).BaseObject;
                    break;
                }
            }
            if (lightFactory != null)
            {
                // Hides the factory's internal fields and its TraceMask, Position and
                // EulerOrientation entries.
                subList = lightFactory.PropertyItems.Where(r => !r.Category.Contains("Internal") && r.DisplayName != "TraceMask" && r.DisplayName != "Position" && r.DisplayName != "EulerOrientation").ToList();
                foreach (PropertyItem p in subList)
                    newFilteredList.Add(p);
            }

            subList = BaseObject.PropertyItems.Where(r => r.Category == "Light Properties").ToList();
            foreach (PropertyItem p in subList)
                newFilteredList.Add(p);

            return newFilteredList;
        }

        public override Panel RefreshProperties()
        {
            // Set before the base refresh so the native editor already has this backdrop selected
            // when the panel is built.
            m_Editor.m_NativeEditor["SelectedBackdrop"].Value = BaseObject.FullName;
            return base.RefreshProperties();
        }
    }
}

using Microsoft.CSharp.RuntimeBinder;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;

namespace HHTools
{
    namespace Data
    {
        using Editors;

        /// <summary>
        /// A 3D layer that owns a linked camera factory object holding its camera settings.
        /// </summary>
        class CameraNode : SceneLayers3D
        {
            public CameraNode(HHBaseObject o, ComEditor cEd, BackdropNode parent) : base(o, cEd, parent)
            {
                // A layer with no factory gets a new one, so GetProperties has camera settings to
                // show.
                if (BaseObject["CameraFactory"].Value.BaseObject == null)
                {
                    HHBaseObject camera = AsyncBaseObjectResult.WaitingNewBaseObject(BaseObject.File, "CNEdEditorCameraFactory", null, new System.Windows.Point(0.0, 0.0));
                    // if it was created succesfully then we assign to the object.
                    if (camera != null)
                    {
                        // Only a factory created here gets 45 as its field of view; existing
                        // factories keep their value.
                        camera["Fov"].Value = 45.0f;
                        BaseObject["CameraFactory"].Value = new HHBaseObjectLink(camera.FullName);
                    }
                }
            }

            public override void OnSelect()
            {
                base.OnSelect();
            }

            /// <summary>
            /// Copies the camera settings from another layer into this layer's factory, creating
            /// the factory if needed. If the source has no factory, nothing is copied, but an
            /// existing local factory is still linked again.
            /// </summary>
            public override void CopyFields(BackdropNode node)
            {
                // Import private backdrop properties.
                HHBaseObject factoryPP = node.BaseObject["CameraFactory"].Value.BaseObject;
                // Localized factory
                HHBaseObject localFactory = BaseObject["CameraFactory"].Value.BaseObject;
                // if private factory is valid then we do stuff first.
                if (factoryPP != null)
                {
                    // Create a new factory if there is none.
                    if (localFactory == null)
                        localFactory = AsyncBaseObjectResult.WaitingNewBaseObject(BaseObject.File, "CNEdEditorCameraFactory", null, new System.Windows.Point(0.0, 0.0));
                    // if the factory is valid we copy the values.
                    if (localFactory != null)
                    {
                        localFactory["ImageKey"].Value = factoryPP["ImageKey"].Value;
                        localFactory["MinExposure"].Value = factoryPP["MinExposure"].Value;
                        localFactory["Fov"].Value = factoryPP["Fov"].Value;
                        localFactory["MaxExposure"].Value = factoryPP["MaxExposure"].Value;
                        localFactory["ExposureAdjustSpeed"].Value = factoryPP["ExposureAdjustSpeed"].Value;
                        localFactory["FocusAdjustSpeed"].Value = factoryPP["FocusAdjustSpeed"].Value;
                        localFactory["LensAperture"].Value = factoryPP["LensAperture"].Value;
                        localFactory["LensFocal"].Value = factoryPP["LensFocal"].Value;
                        localFactory["MaxCoCRadius"].Value = factoryPP["MaxCoCRadius"].Value;
                        localFactory["LuminanceHistogramFilterWindow"].Value = factoryPP["LuminanceHistogramFilterWindow"].Value;
                        localFactory["NearClipPlane"].Value = factoryPP["NearClipPlane"].Value;
                        localFactory["FarClipPlane"].Value = factoryPP["FarClipPlane"].Value;
                        // Fov is copied a second time here, with the same source value as above.
                        localFactory["Fov"].Value = factoryPP["Fov"].Value;
                        localFactory["LightType"].Value = factoryPP["LightType"].Value;
                        localFactory["AspectRatio"].Value = factoryPP["AspectRatio"].Value;
                        localFactory["Exposure"].Value = factoryPP["Exposure"].Value;
                        localFactory["RenderTarget"].Value = factoryPP["RenderTarget"].Value;
                    }
                }
                // if local factory is still valid.
                if (localFactory != null)
                {
                    // Links the factory again even when it already existed, which covers one
                    // created just above.
                    BaseObject["CameraFactory"].Value = new HHBaseObjectLink(localFactory.FullName);
                }

                // We call the regular function.
                base.CopyFields(node);
            }

            /// <summary>
            /// We change the default behavior for camera, we need to expose all the properties in the camera factory.
            /// </summary>
            public override List<PropertyItem> GetProperties()
            {
                // we return the properties from the object itself.
                var properties = BaseObject.PropertyItems.Where(r => (r.Category == "Camera Properties" || r.Category == "3D Backdrops")).ToList();

                // We get the factory object and export the properties.
                HHBaseObjectLink factoryLink = BaseObject["CameraFactory"].Value;
                // This may be null; then only the layer's own properties are returned.
                HHBaseObject factory = factoryLink.BaseObject;
                // fetch the attach property from the list.
                var attachToSocket = properties.Where(c => c.DisplayName == "AttachToSocket").ToList();
                // attach the editor, we search for the parent object.
                attachToSocket[0].EditorType = typeof(SocketSelector);
                // SocketSelector reads this value as the layer whose "Sockets" fill its list. If
                // the layer has no "AttachToSocket" property, attachToSocket[0] throws.
                attachToSocket[0].Attributes = Parent.BaseObject;

                // if the factory is not null we do stuffs.
                if (factory != null)
                {
                    // Import camera properties.
                    var cameraprops = (factory.PropertyItems.Where(r => (!r.Category.Contains("Internal") && r.DisplayName != "TraceMask" && r.DisplayName != "Position" && r.DisplayName != "EulerOrientation"))).ToList();

                    // add the properties
                    foreach (var propitem in cameraprops)
                    {
                        // These items belong to the factory, so edits to them change the factory
                        // object, not the layer.
                        properties.Add(propitem);
                    }
                }

                // return the list.
                return properties;
            }

            /// <summary>
            /// Every refresh marks this camera layer as the editor's selected backdrop, replacing
            /// any earlier one.
            /// </summary>
            public override Panel RefreshProperties()
            {
                // We update the name of the active camera, all cameras share the same value
                m_Editor.m_NativeEditor["SelectedBackdrop"].Value = BaseObject.FullName;
                
                return base.RefreshProperties();
            }
        }
    }
}

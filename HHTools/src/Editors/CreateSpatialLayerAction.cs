/*
 * Adds a spatial layer descriptor to the array held by a field, either by creating a new
 * "CParticleSpatialDescriptor" or by taking descriptors merged in from pasted text, and gives each
 * added layer a fresh LayerName. Both paths open a global transaction on the file's action manager
 * first and end it last, so all their edits fall inside one transaction. In each case the array is
 * read from the field, appended to, renamed through its last link, and then assigned back to the
 * field.
 */
using System.Collections.Generic;
using System.Linq;

namespace HHTools.Editors
{
    public class CreateSpatialLayerAction
    {
        public static void Execute(HHBaseObjectField spatialLayersField, AbstractNode callingNode)
        {
            spatialLayersField.ParentObject.File.ActionManager.CreateAndRegisterGlobalTransaction("NewSpatialLayer", "Create New SpatialLayer");

            using (Scope scope = new Scope())
            {
                HHBaseObject newSpatialLayerDescriptor = AsyncBaseObjectResult.WaitingNewBaseObject(spatialLayersField.ParentObject.File, "CParticleSpatialDescriptor");
                // If creation yields null, nothing is added, but the transaction opened above is
                // still ended after the scope.
                if (newSpatialLayerDescriptor != null)
                {
                    // The name comes from FindNextPasteName with the base "SpatialLayer_1", not
                    // from that base used as is.
                    string pasteName = AbstractNode.FindNextPasteName(spatialLayersField.ParentObject.File, "SpatialLayer_1", callingNode);

                    HHBaseObjectArrayLink spatialLayersBaseObjects = spatialLayersField.Value as HHBaseObjectArrayLink;
                    
                    spatialLayersBaseObjects.Add(new HHBaseObjectLink(newSpatialLayerDescriptor.FullName));

                    // This relies on Add appending, so index Count - 1 is the link just added; it
                    // is read back to reach the descriptor object.
                    HHBaseObject spatialLayerObject = spatialLayersBaseObjects[spatialLayersBaseObjects.Count - 1].BaseObject;
                    spatialLayerObject["LayerName"].Value = pasteName;

                    // Writes the changed array back through the field's Value setter rather than
                    // only mutating the array object.
                    spatialLayersField.Value = spatialLayersBaseObjects;
                }
            }

            spatialLayersField.ParentObject.File.ActionManager.InvokeEndLastTransaction();
        }

        public static void PasteSpatialLayer(HHBaseObjectField spatialLayersField, string pasteString, AbstractNode callingNode)
        {
            HHBaseObjectFile spatialLayersFile = spatialLayersField.ParentObject.File;
            spatialLayersFile.ActionManager.CreateAndRegisterGlobalTransaction("Paste", "Pasted a SpatialLayer from clipboard content");

            List<HHBaseObject> mergedObjects = AsyncBaseObjectMergeFileResult.WaitingMergeFiles(spatialLayersFile, pasteString);

            foreach (HHBaseObject childObject in mergedObjects)
            {
                // Only descriptors that nothing references yet are linked into the field; any
                // other merged objects stay in the file as merged.
                if (childObject.IsTypeOf("CParticleSpatialDescriptor") &&
                    childObject.ReferencingObjects.Count == 0)
                {
                    // The pasted descriptor's own LayerName is the base for its new name.
                    string pasteName = AbstractNode.FindNextPasteName(spatialLayersFile, childObject["LayerName"].Value, callingNode);

                    HHBaseObjectArrayLink spatialLayersBaseObjects = spatialLayersField.Value as HHBaseObjectArrayLink;

                    spatialLayersBaseObjects.Add(new HHBaseObjectLink(childObject.FullName));

                    HHBaseObject spatialLayerObject = spatialLayersBaseObjects[spatialLayersBaseObjects.Count - 1].BaseObject;
                    spatialLayerObject["LayerName"].Value = pasteName;

                    spatialLayersField.Value = spatialLayersBaseObjects;
                }
            }

            spatialLayersFile.ActionManager.InvokeEndLastTransaction();
        }
    }
}

namespace HHTools.Editors
{
    /// <summary>
    /// Edits of a shape sampler's shapes. A sampler's "Shape" links one CShapeDescriptor, or a
    /// CShapeDescriptorCollection holding several in "SubShapes". Each edit is one undo step.
    /// </summary>
    public static class ActionShape
    {
        /// <summary>Turns the sampler's single shape into a collection holding that shape.</summary>
        public static void CheckShapeCollectionAndCreateIFN(ParticleSamplerShape sampler)
        {
            if (sampler.IsShapeCollection)
                return;
            HHBaseObjectFile file = sampler.BaseObject.File;
            file.ActionManager.CreateAndRegisterGlobalTransaction("Create ShapeDescriptorCollection", "Create ShapeDescriptorCollection Node", null);
            HHBaseObject shape = sampler.Shape;
            HHBaseObject collection = AsyncBaseObjectResult.WaitingNewBaseObject(file, "CShapeDescriptorCollection");
            HHBaseObjectArrayLink shapes = collection["SubShapes"].Value;
            shapes.Add(new HHBaseObjectLink(shape.FullName));
            collection["SubShapes"].Value = shapes;
            sampler.BaseObject["Shape"].Value = new HHBaseObjectLink(collection.FullName);
            file.ActionManager.InvokeEndLastTransaction();
        }

        /// <summary>Adds a new shape to the sampler, making its shape a collection first.</summary>
        public static void CreateShape(HHBaseObject samplerObject, ParticleSamplerShape sampler)
        {
            CheckShapeCollectionAndCreateIFN(sampler);
            CreateShapeDescriptor(sampler.ShapeCollection);
        }

        /// <summary>Appends a new shape descriptor to a shape collection.</summary>
        public static void CreateShapeDescriptor(HHBaseObject collection)
        {
            if (collection == null || collection.HandlerName != "CShapeDescriptorCollection")
                return;
            HHBaseObjectFile file = collection.File;
            file.ActionManager.CreateAndRegisterGlobalTransaction("New Shape", "Create a new CShapeDescriptor", null);
            HHBaseObject shape = AsyncBaseObjectResult.WaitingNewBaseObject(file, "CShapeDescriptor");
            HHBaseObjectArrayLink shapes = collection["SubShapes"].Value;
            shapes.Add(new HHBaseObjectLink(shape.FullName));
            collection["SubShapes"].Value = shapes;
            file.ActionManager.InvokeEndLastTransaction();
        }
    }
}

namespace HHTools.Editors
{
    public class CreateSamplerAction
    {
        /// <summary>
        /// Appends a new sampler of the handler's type to the sampler list, named after its type
        /// and unique in the effect. A shape sampler gets a shape descriptor.
        /// </summary>
        public static void Execute(HHBaseObject particleEffect, HHBaseObjectField samplerList, HHBaseObjectHandler handler)
        {
            Create(particleEffect, samplerList, handler, "CShapeDescriptor");
        }

        /// <summary>Same as Execute, but a shape sampler gets an empty shape collection.</summary>
        public static void CreateRawSamplerShapeCollection(HHBaseObject particleEffect, HHBaseObjectField samplerList, HHBaseObjectHandler handler)
        {
            Create(particleEffect, samplerList, handler, "CShapeDescriptorCollection");
        }

        private static void Create(HHBaseObject particleEffect, HHBaseObjectField samplerList, HHBaseObjectHandler handler, string shapeHandler)
        {
            HHBaseObjectFile file = samplerList.ParentObject.File;
            // The sampler, its shape and its entry in the list undo as one step.
            file.ActionManager.CreateAndRegisterGlobalTransaction("NewSampler", "Create a new " + handler.PublishedName, null);

            HHBaseObject sampler = AsyncBaseObjectResult.WaitingNewBaseObject(file, handler.PublishedName);
            sampler["SamplerName"].Value = ParticleDescriptor.GenerateNewSamplerName(particleEffect, samplerList, handler.PublishedName);
            if (handler.PublishedName == "CParticleSamplerShape")
            {
                HHBaseObject shape = AsyncBaseObjectResult.WaitingNewBaseObject(file, shapeHandler);
                sampler["Shape"].Value = new HHBaseObjectLink(shape.FullName);
            }

            // Assigned back so the field records the change.
            HHBaseObjectArrayLink samplers = samplerList.Value as HHBaseObjectArrayLink;
            samplers.Add(new HHBaseObjectLink(sampler.FullName));
            samplerList.Value = samplers;

            file.ActionManager.InvokeEndLastTransaction();
        }
    }
}

namespace HHTools.Editors
{
    public class CreateRendererAction
    {
        /// <summary>Adds a new renderer of the given type to the descriptor.</summary>
        public static void Execute(string handlerName, HHBaseObject descriptor)
        {
            HHBaseObjectFile file = descriptor.File;
            file.ActionManager.CreateAndRegisterGlobalTransaction("NewRenderer", "Create a new " + handlerName, null);
            HHBaseObject renderer = AsyncBaseObjectResult.WaitingNewBaseObject(file, handlerName);
            InsertParticleRenderer(renderer, descriptor, -1);
            file.ActionManager.InvokeEndLastTransaction();
        }

        /// <summary>
        /// A descriptor's "Renderer" links one renderer, or a CParticleRenderer_List holding
        /// several in "Renderers". The renderer is linked directly when the descriptor has none;
        /// otherwise it goes into the list (made from the current renderer if needed) at index, or
        /// last when index is outside the list.
        /// </summary>
        public static void InsertParticleRenderer(HHBaseObject renderer, HHBaseObject descriptor, int index)
        {
            HHBaseObjectLink current = descriptor["Renderer"].Value as HHBaseObjectLink;
            HHBaseObject currentRenderer = current != null && !string.IsNullOrEmpty(current.TargetPath) ? current.BaseObject : null;
            if (currentRenderer == null || currentRenderer.IsDestroyed)
            {
                descriptor["Renderer"].Value = new HHBaseObjectLink(renderer.FullName);
                return;
            }

            HHBaseObject list = currentRenderer;
            if (currentRenderer.HandlerName != "CParticleRenderer_List")
            {
                list = AsyncBaseObjectResult.WaitingNewBaseObject(descriptor.File, "CParticleRenderer_List");
                HHBaseObjectArrayLink first = new HHBaseObjectArrayLink();
                first.Add(new HHBaseObjectLink(currentRenderer.FullName));
                list["Renderers"].Value = first;
                descriptor["Renderer"].Value = new HHBaseObjectLink(list.FullName);
            }

            HHBaseObjectArrayLink renderers = list["Renderers"].Value as HHBaseObjectArrayLink;
            if (index < 0 || index > renderers.Count)
                index = renderers.Count;
            renderers.Insert(index, new HHBaseObjectLink(renderer.FullName));
            list["Renderers"].Value = renderers;
        }
    }
}

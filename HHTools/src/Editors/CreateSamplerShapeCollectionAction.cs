/*
 * Adds a new sampler to a particle descriptor inside one global transaction. It creates the
 * sampler object, gives it a generated name and appends a link to it in the descriptor's Samplers
 * list. A shape sampler also gets a new shape collection holding one shape descriptor.
 */
using System;
using System.Collections.Generic;

namespace HHTools.Editors
{
    public class CreateSamplerShapeCollectionAction
    {
			public static void Execute(ParticleDescriptor desc, HHBaseObjectHandler handler, ParticleSamplersList Parent)
			{
				// The transaction opened here is closed at the end of the method, even when no
				// object is created.
				desc.Parent.BaseObject.File.ActionManager.CreateAndRegisterGlobalTransaction();
	      using (new Scope())
	      {
					HHBaseObject NewObject = desc.Parent.BaseObject.File.NewObject(desc.Parent.BaseObject.File, handler.PublishedName);
	        if (NewObject != null)
	        {
						NewObject["SamplerName"].Value = ParticleDescriptor.GenerateNewSamplerName(desc.Parent.m_Editor.ToolLayers.m_ParticleEffect.BaseObject, desc.Samplers, handler.PublishedName);

						if (handler.PublishedName == "CParticleSamplerShape")
						{
							HHBaseObject collection = NewObject.File.NewObject(NewObject.File, "CShapeDescriptorCollection");
							HHBaseObject descr = NewObject.File.NewObject(NewObject.File, "CShapeDescriptor");

							// The sampler holds the collection by full name, and the collection
							// holds the descriptor by full name.
							NewObject["Shape"].Value = new HHBaseObjectLink(collection.FullName);
							List<HHBaseObjectLink> ls = (List<HHBaseObjectLink>)(collection["SubShapes"].Value);
							ls.Add(new HHBaseObjectLink(descr.FullName));
							// The edited list is assigned back so the change goes through the
							// Value setter.
							collection["SubShapes"].Value = ls;
						}

						List<HHBaseObjectLink> sampLst = desc.Samplers.Value as List<HHBaseObjectLink>;
						sampLst.Add(new HHBaseObjectLink(NewObject.FullName));
						desc.Samplers.Value = sampLst;
	        }
	      }
    
        // Ending the transaction is queued on the dispatcher rather than called directly.
        DispatcherHelper.GetCurrentDispatcher().BeginInvoke(new Action(desc.Parent.BaseObject.File.ActionManager.EndLastTransaction));
			}
    }
}

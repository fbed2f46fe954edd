/*
 * Provides the particle-editor tree node for evolvers, plus two combo-box value editors for
 * picking a sampler by name. ParticleEvolver exposes an undoable Active flag, drag-and-drop rules
 * and transactional deletion. The collision and attractor subclasses each redirect one property
 * ("Collider" or "Shape") to one of these editors. They pass an SSamplersDesc through
 * PropertyItem.Attributes that carries the effect-wide and state-local sampler lists.
 * ShapeSelector stores a link to the chosen sampler object, while SamplerSelector_String stores
 * the sampler's name as a string, filtered by a class name. Each editor subscribes to the
 * property's UpdateFromSourceNotifier when built and unsubscribes in its finalizer.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace HHTools.Editors
{
	public class ParticleEvolver : ParticleNode
	{
		#region Constructor destructor
		/// <summary>
		/// Owning state; subclasses read its descriptor's Samplers field as the local sampler list
		/// for their selectors.
		/// </summary>
		public ParticleState m_State;

        public ParticleEvolver(ParticleEditor ed, ParticleNode parent, ParticleState state, HHBaseObject pEvol) : base(ed, parent, pEvol)
        {
            IsDraggable = true;
            m_State = state;
            // Keeps the IsActive bindings in sync when the Active field changes from any source;
            // the matching unsubscribe is in OnDispose.
            BaseObject["Active"].Notifiers += UpdateIsActive;
        }

        public override void OnDispose()
        {
            BaseObject["Active"].Notifiers -= UpdateIsActive;

            base.OnDispose();
        }
		#endregion
		
		#region Node properties
		public override string NodeName()
		{
			return BaseObject.HandlerName;
		}

		/// <summary>
		/// Raises change notifications for IsActive and the two display properties derived from it,
		/// so the opacity and colour bindings refresh with the flag.
		/// </summary>
		public bool UpdateIsActive(object o)
		{
			OnPropertyChanged("IsActive");
			OnPropertyChanged("IsActive_ForegroundColor");
			OnPropertyChanged("IsActive_Opacity");
			return true;
		}

		public bool IsActive
		{
			get
			{
				return (bool)BaseObject["Active"].Value;
			}
			set
			{
				// The write is wrapped in a global transaction so it becomes one recorded action;
				// the transaction must be ended after the write, and the write itself fires
				// UpdateIsActive through the notifier.
				BaseObject.File.ActionManager.CreateAndRegisterGlobalTransaction("SetActive", "Changed field Active of " + BaseObject.Name + " to " + value.ToString(), null);
				BaseObject["Active"].Value = value;
				BaseObject.File.ActionManager.InvokeEndLastTransaction();
			}
		}

		/// <summary>
		/// Returns WPF #ARGB colour strings that differ only in alpha, so an inactive evolver is
		/// drawn dimmer than an active one.
		/// </summary>
		public string IsActive_ForegroundColor
		{
			get
			{
				if (!IsActive)
				{
					return "#4FFF";

				}
				else
				{
					return "#BFFF";
				}
			}
		}

		public float IsActive_Opacity
		{
			get
			{
				if (!IsActive)
				{
					return 0.25f;

				}
				else
				{
					return 1f;
				}
			}
		}
		#endregion
		
		#region Drag and drop
		/// <summary>
		/// A dragged evolver may be dropped only under a state or a local-space evolver node.
		/// </summary>
		public override bool IsTargetNodeCompatibleParent(AbstractNode nd)
		{
			if (nd is ParticleState || nd is ParticleEvolverLocalSpace)
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Only another evolver counts as a valid sibling, so evolvers can be reordered among
		/// themselves.
		/// </summary>
		public override bool IsTargetNodeCompatibleSibling(AbstractNode nd)
		{
			if (nd is ParticleEvolver)
			{
				return true;
			}
			return false;
		}
		#endregion
		
		#region Delete
		public override void OnDelete()
		{
			// Deletion of the object and its connected objects happens inside one transaction, so
			// it is recorded as a single action.
			BaseObject.File.ActionManager.CreateAndRegisterGlobalTransaction("Delete", "Deleted " + BaseObject.Name, null);
			BaseObject.File.DeleteInternalConnectedObjects(BaseObject);
			BaseObject.File.ActionManager.InvokeEndLastTransaction();
		}
		#endregion
	}
	
	public class ShapeSelector : ValueEditorBase
	{
		private PropertyItem Owner;
		private ComboBox m_ComboBox;

		public ShapeSelector(PropertyItem property) : base(property)
		{
			Owner = property;
			m_ComboBox = new ComboBox();
			m_ComboBox.Items.Add("<none>");
			m_ComboBox.SelectedItem = "<none>";
			m_ComboBox.SelectionChanged += OnSelectionChanged;

			property.UpdateFromSourceNotifier += OnUpdateFromSourceNotifier;

			HHBaseObjectLink linkToShape = property.Value as HHBaseObjectLink;

			// Attributes must be an SSamplersDesc, as set by
			// ParticleEvolverCollisions.GetProperties, or the field reads below fail.
			SSamplersDesc attributeDesc = property.Attributes as SSamplersDesc;

			HHBaseObjectField attributeSamplers = attributeDesc.AttributeSamplers;
			HHBaseObjectField localSamplers = attributeDesc.LocalSamplers;

			HHBaseObjectArrayLink attributeArray = attributeSamplers.Value as HHBaseObjectArrayLink;
			// Effect-wide samplers are listed before the state's local ones, and only shape
			// samplers are added; a name present in both lists appears twice.
			foreach (HHBaseObjectLink link in attributeArray)
			{
				if (link.BaseObject.IsTypeOf("CParticleSamplerShape"))
				{
					m_ComboBox.Items.Add(link.BaseObject["SamplerName"].Value);
				}
			}
			attributeArray = localSamplers.Value as HHBaseObjectArrayLink;
			foreach (HHBaseObjectLink link in attributeArray)
			{
				if (link.BaseObject.IsTypeOf("CParticleSamplerShape"))
				{
					m_ComboBox.Items.Add(link.BaseObject["SamplerName"].Value);
				}
			}

			{
				var shapeObj = linkToShape != null ? linkToShape.BaseObject : null;
				if (shapeObj != null)
				{
					foreach (var shape in m_ComboBox.Items)
					{
						if (shapeObj["SamplerName"].Value == shape)
						{
							m_ComboBox.SelectedItem = shape;
							break;
						}
					}
				}
				else
				{
					m_ComboBox.SelectedItem = "<none>";
				}
				Children.Add(m_ComboBox);
			}
		}

		/// <summary>
		/// Resolves the chosen name back to a sampler object by searching the combined lists, where
		/// the first shape sampler with that name wins. Relinking the object that is already linked
		/// is skipped; otherwise a fresh link is stored by the object's full name.
		/// </summary>
		private void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (m_ComboBox.SelectedItem != null)
			{
				if (m_ComboBox.SelectedItem as string == "<none>")
				{
					Property.Value = null;
				}
				else
				{
					string shapeName = m_ComboBox.SelectedItem as string;

					SSamplersDesc attributeDesc = Property.Attributes as SSamplersDesc;

					HHBaseObjectField attributeSamplers = attributeDesc.AttributeSamplers;
					HHBaseObjectField localSamplers = attributeDesc.LocalSamplers;

					HHBaseObjectArrayLink attributeArray = new HHBaseObjectArrayLink(attributeSamplers.Value as HHBaseObjectArrayLink);
					attributeArray.AddRange(localSamplers.Value);
					foreach (HHBaseObjectLink link in attributeArray)
					{
						if (link.BaseObject.IsTypeOf("CParticleSamplerShape"))
						{
							if (link.BaseObject["SamplerName"].Value == shapeName)
							{
								var previousLink = Property.Value as HHBaseObjectLink;
								if (previousLink != null && link.BaseObject == previousLink.BaseObject)
								{
									return;
								}
								Property.Value = new HHBaseObjectLink(link.BaseObject.FullName);
								break;
							}
						}
					}
				}
			}
		}

		bool OnUpdateFromSourceNotifier(object obj)
		{
			if (Property.IsDefaultValue)
			{
				m_ComboBox.SelectedItem = "<none>";
				return true;
			}

			return false;
		}

		/// <summary>
		/// The finalizer is the only place the notifier subscription made in the constructor is
		/// removed.
		/// </summary>
		~ShapeSelector()
		{
			Dispose();
		}

		private void Dispose()
		{
			var property = Property;
			property.UpdateFromSourceNotifier -= OnUpdateFromSourceNotifier;
		}

		public override void FocusFirstElement()
		{
			Keyboard.Focus(m_ComboBox);
		}
	}

	public class SamplerSelector_String : ValueEditorBase
	{
		private PropertyItem Owner;
		private ComboBox m_ComboBox;
		/// <summary>
		/// Class name used to filter the samplers offered, taken from
		/// SSamplersDesc.SamplerClassName.
		/// </summary>
		private string m_SamplerClassName;

		public SamplerSelector_String(PropertyItem property) : base(property)
		{
			Owner = property;
			m_ComboBox = new ComboBox();
			m_ComboBox.Items.Add("<none>");
			m_ComboBox.SelectedItem = "<none>";
			m_ComboBox.SelectionChanged += OnSelectionChanged;

			property.UpdateFromSourceNotifier += OnUpdateFromSourceNotifier;

			string linkToSampler = property.Value as string;

			SSamplersDesc attributeDesc = property.Attributes as SSamplersDesc;

			m_SamplerClassName = attributeDesc.SamplerClassName;

			HHBaseObjectField attributeSamplers = attributeDesc.AttributeSamplers;
			HHBaseObjectField localSamplers = attributeDesc.LocalSamplers;

			HHBaseObjectArrayLink attributeArray = attributeSamplers.Value as HHBaseObjectArrayLink;
			foreach (HHBaseObjectLink link in attributeArray)
			{
				// The filter is whatever class SSamplersDesc names, so the same editor can serve
				// different sampler kinds.
				if (link.BaseObject.IsTypeOf(m_SamplerClassName))
				{
					m_ComboBox.Items.Add(link.BaseObject["SamplerName"].Value);
				}
			}
			attributeArray = localSamplers.Value as HHBaseObjectArrayLink;
			foreach (HHBaseObjectLink link in attributeArray)
			{
				if (link.BaseObject.IsTypeOf(m_SamplerClassName))
				{
					m_ComboBox.Items.Add(link.BaseObject["SamplerName"].Value);
				}
			}

			if (linkToSampler != String.Empty)
			{
				foreach (object name in m_ComboBox.Items)
				{
					if (name.ToString() == linkToSampler)
					{
						m_ComboBox.SelectedItem = name;
						break;
					}
				}
			}
			else
			{
				m_ComboBox.SelectedItem = "<none>";
			}
			Children.Add(m_ComboBox);
		}

		private void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (m_ComboBox.SelectedItem != null)
			{
				if (m_ComboBox.SelectedItem as string == "<none>")
				{
					Property.Value = "";
				}
				else
				{
					string samplerName = m_ComboBox.SelectedItem as string;

					SSamplersDesc attributeDesc = Property.Attributes as SSamplersDesc;

					HHBaseObjectField attributeSamplers = attributeDesc.AttributeSamplers;
					HHBaseObjectField localSamplers = attributeDesc.LocalSamplers;

					HHBaseObjectArrayLink attributeArray = new HHBaseObjectArrayLink(attributeSamplers.Value as HHBaseObjectArrayLink);
					attributeArray.AddRange(localSamplers.Value);
					foreach (HHBaseObjectLink link in attributeArray)
					{
						if (link.BaseObject.IsTypeOf(m_SamplerClassName))
						{
							if (link.BaseObject["SamplerName"].Value == samplerName)
							{
								if ((object)link.BaseObject == Property.Value)
								{
									return;
								}
								// The name, not a link, is written, so the property keeps
								// referring to the sampler by its SamplerName.
								Property.Value = samplerName;
								break;
							}
						}
					}
				}
			}
		}

		bool OnUpdateFromSourceNotifier(object obj)
		{
			if (Property.Value as string == String.Empty)
			{
				m_ComboBox.SelectedItem = "<none>";
				return true;
			}

			return false;
		}

		~SamplerSelector_String()
		{
			Dispose();
		}

		private void Dispose()
		{
			var property = Property;
			property.UpdateFromSourceNotifier -= OnUpdateFromSourceNotifier;
		}

		public override void FocusFirstElement()
		{
			Keyboard.Focus(m_ComboBox);
		}
	}

	/// <summary>
	/// Carries the two sampler list fields (and, for the string selector, a class name) from an
	/// evolver node to its value editor through PropertyItem.Attributes.
	/// </summary>
	public class SSamplersDesc
	{
		public HHBaseObjectField AttributeSamplers;
		public HHBaseObjectField LocalSamplers;
		/// <summary>
		/// Left null by ParticleEvolverCollisions, whose ShapeSelector filters on a fixed class
		/// instead.
		/// </summary>
		public string SamplerClassName;

		public SSamplersDesc(HHBaseObjectField attributeSamplers, HHBaseObjectField localSamplers)
		{
			AttributeSamplers = attributeSamplers;
			LocalSamplers = localSamplers;
		}
	}

	public class ParticleEvolverCollisions : ParticleEvolver
	{
		public ParticleEvolverCollisions(ParticleEditor ed, ParticleNode parent, ParticleState state, HHBaseObject pEvol)
			: base(ed, parent, state, pEvol)
		{
		}

		/// <summary>
		/// Expects the base list to contain a property displayed as "Collider"; if none exists,
		/// indexing shapes[0] throws. Only the first match is changed.
		/// </summary>
		public override List<PropertyItem> GetProperties()
		{
			List<PropertyItem> properties = base.GetProperties();
			var shapes = properties.Where(c => c.DisplayName == "Collider").ToList();
			shapes[0].EditorType = typeof(ShapeSelector);
			// Effect-wide samplers come from the particle effect's attributes, and local ones from
			// the owning state's descriptor.
			SSamplersDesc a = new SSamplersDesc(m_Editor.ToolLayers.m_ParticleEffect.Attributes.Samplers, m_State.m_Descriptor.Samplers);
			shapes[0].Attributes = a;
			return properties;
		}
	}

	public class ParticleEvolverAttractor : ParticleEvolver
	{
		public ParticleEvolverAttractor(ParticleEditor ed, ParticleNode parent, ParticleState state, HHBaseObject pEvol)
			: base(ed, parent, state, pEvol)
		{
		}

		/// <summary>
		/// Same pattern as the collision node, but for the "Shape" property, which stores a sampler
		/// name instead of a link.
		/// </summary>
		public override List<PropertyItem> GetProperties()
		{
			List<PropertyItem> properties = base.GetProperties();
			var shapes = properties.Where(c => c.DisplayName == "Shape").ToList();
			shapes[0].EditorType = typeof(SamplerSelector_String);
			SSamplersDesc a = new SSamplersDesc(m_Editor.ToolLayers.m_ParticleEffect.Attributes.Samplers, m_State.m_Descriptor.Samplers);
			// Restricts the string selector to shape samplers, matching the filter ShapeSelector
			// applies directly.
			a.SamplerClassName = "CParticleSamplerShape";
			shapes[0].Attributes = a;
			return properties;
		}
	}
}

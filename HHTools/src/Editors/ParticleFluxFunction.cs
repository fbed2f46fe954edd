/*
 * A tree node for a flux function curve. Editing opens the curve resource in the content browser.
 * The embedded curve editor is built lazily from the object's full name and cached until
 * RefreshCurveEditor clears it. Pasting merges clipboard text into the file and copies the values,
 * times and tangents of the first unreferenced sampler curve onto this object, all within one
 * transaction, and then rebuilds the editor.
 */
using HHTools.Utils;
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using HHActions;
using System.Linq;

namespace HHTools.Editors
{
	public class ParticleFluxFunction : ParticleNode
	{
		public DelegateCommand<ParticleFluxFunction> EditSplineCommand
		{
			get;
			set;
		}

		public ParticleFluxFunction(ParticleEditor b, ParticleNode parent, HHBaseObject l) : base(b, parent, l)
		{
			EditSplineCommand = new DelegateCommand<ParticleFluxFunction>(OnEdit);
		}

		public override string NodeName()
		{
			return "FluxFunction";
		}

		public override void OnDelete()
		{
			BaseObject.File.ActionManager.CreateAndRegisterGlobalTransaction("DeleteNode", "Delete Node",null);

			BaseObject.File.DeleteInternalConnectedObjects(BaseObject);

			BaseObject.File.ActionManager.InvokeEndLastTransaction();
		}

		public void OnEdit(ParticleFluxFunction l)
		{
			ContentBrowser.Instance.OpenResourceObject(BaseObject.FullName);
		}

		public override void OnPaste(int index)
		{
			string Content = System.Windows.Clipboard.GetText();

			BaseObject.File.ActionManager.CreateAndRegisterGlobalTransaction("PasteNode", "Paste Node", null);

			using (var Scope = new Scope())
			{
				// The clipboard content is merged into this file, giving new base objects. Only a
				// sampler curve that nothing references yet is taken as the pasted source.
				var NewBOs = AsyncBaseObjectMergeFileResult.WaitingMergeFiles(BaseObject.File, Content);

				foreach (var BO in NewBOs)
				{
					if (BO.HandlerName == "CSamplerCurve" || BO.HandlerName == "CParticleSamplerCurve")
					{
						if (BO.ReferencingObjects.Count == 0)
						{
							BaseObject["ValueType"].Value = BO["ValueType"].Value;
							BaseObject["FloatValues"].Value = BO["FloatValues"].Value;

							//Fit Times between [0; 1]

							dynamic Times = BO["Times"].Value;

							int NbTimes = Times.Count;
							float MinTime = 0.0f;
							float MaxTime = 0.0f;

							// MinTime starts at 0, so only negative times shift the curve. For
							// example, -0.5, 0.5, 1.5 becomes 0, 1, 2, which the scaling below
							// turns into 0, 0.5, 1.
							foreach (var t in Times)
							{
								float tf = (float)t;
								if (tf < MinTime)
									MinTime = tf;
							}

							if (MinTime != 0.0f)
							{
								for (int i = 0; i < NbTimes; ++i)
								{
									Times[i] = Times[i] - MinTime;
								}
							}

							foreach (var t in Times)
							{
								float tf = (float)t;
								if (tf > MaxTime)
									MaxTime = tf;
							}

							// Scaling is skipped when the largest time is 0, which avoids dividing
							// by zero. For example, times 0.2, 0.8 become 0.25, 1.
							if (MaxTime != 1.0f && MaxTime != 0.0f)
							{
								for (int i = 0; i < NbTimes; ++i)
								{
									Times[i] = Times[i] / MaxTime;
								}
							}

							BaseObject["Times"].Value = Times;

							//End fixing times

							dynamic FloatTangents = BO["FloatTangents"].Value;
							// With no tangents, the existing tangents are kept. Either way, the
							// loop stops after the first matching curve.
							if (FloatTangents.Count <= 0)
								break;

							BaseObject["FloatTangents"].Value = FloatTangents;
						
							break;
						}
					}
				}
			}

			BaseObject.File.ActionManager.InvokeEndLastTransaction();

			RefreshCurveEditor();
		}

		CurveEditor _CurveEditor;

		public void RefreshCurveEditor()
		{
			// Clearing the cache makes RefreshEditor build a new curve editor when the current
			// node is refreshed.
			_CurveEditor = null;
			m_Editor.ToolLayers.RefreshCurrentNode();
		}

		public override UserControl RefreshEditor()
		{
			if (_CurveEditor == null)
			{
				ActionManager.BeginDiscardActions();

				if (!String.IsNullOrEmpty(BaseObject.FullName))
				{
					_CurveEditor = CurveEditor.CreateCurveEditor(BaseObject.FullName, (ParentNode as ParticleNode).m_Editor, true, true);
				}

				ActionManager.EndDiscardActions();
			}

			return _CurveEditor;
		}

		public override List<PropertyItem> GetProperties()
		{
			if (BaseObject != null)
			{
				return HBOProperties.BuildPropertyItems(BaseObject).Where(r => r.DisplayName == "MinLimits" || r.DisplayName == "MaxLimits" || r.DisplayName == "IsProbabilityCurve" || r.DisplayName == "Quality").ToList();
			}
			
			return new List<PropertyItem>();
		}
	}
}

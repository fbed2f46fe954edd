/*
 * Creates particle evolvers and attaches them to a parent object inside one transaction. A name is
 * picked from a per-handler prefix, and then handler-specific setup runs. Script evolvers get an
 * empty Eval expression, Field evolvers get a sampler curve evaluator, and Spawner evolvers get a
 * full child descriptor. In that descriptor, a billboard renderer and an "Evolvers" state run a
 * physics evolver.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using ICSharpCode.AvalonEdit;
using HHTools.Data;
using HHTools.Utils;

namespace HHTools.Editors
{
	public class EvolverHelper
	{
		/// <summary>
		/// Handlers missing from this map fall back to the "Evolver_" prefix in
		/// GenerateNewEvolverName.
		/// </summary>
		public static Dictionary<string, string> EvolverNameToNick = new Dictionary<string, string>
		{
			{ "CParticleEvolver_Localspace", "LocalSpace" },
			{ "CParticleEvolver_Collisions", "Collisions" },
			{ "CParticleEvolver_Spawner", "Trail" },
			{ "CParticleEvolver_Script", "Script" },
			{ "CParticleEvolver_Field", "Field" }
		};

		/// <summary>
		/// Creates a curve only when the link's target path is null or empty, so an existing link,
		/// of any type, is left unchanged.
		/// </summary>
		public static void CreateSamplerCurveIFN(HHBaseObject objParent, HHBaseObjectField l)
		{
			if (String.IsNullOrEmpty(l.Value.TargetPath))
			{
				HHBaseObject obj = AsyncBaseObjectResult.WaitingNewBaseObject(objParent.File, "CParticleSamplerCurve");
				l.Value = new HHBaseObjectLink(obj.FullName);
			}
		}

		/// <summary>
		/// For example, "CParticleEvolver_Spawner" yields the prefix "Trail_", while
		/// "CParticleEvolver_Physics" yields "Evolver_". The numbered name is then chosen within f.
		/// </summary>
		public static string GenerateNewEvolverName(HHBaseObjectFile f, string publishedName)
		{
			string nextName = "Evolver_";
			if (EvolverNameToNick.ContainsKey(publishedName))
				nextName = EvolverNameToNick[publishedName] + "_";

			return Tools.GetNextNumberedObjectName(f, nextName);
		}

		public static void NewEvolver(HHBaseObject obj, string evolverFieldKey, string handler)
		{
			obj.File.ActionManager.CreateAndRegisterGlobalTransaction("NewEvolver", "Created new " + handler);
			using (new HHTools.Scope())
			{
				string evoName = GenerateNewEvolverName(obj.File, handler);
				HHBaseObject newEvolver = AsyncBaseObjectResult.WaitingNewBaseObject(obj.File, handler, evoName);
				if (handler == "CParticleEvolver_Script")
				{
					HHBaseObject newExpression = AsyncBaseObjectResult.WaitingNewBaseObject(obj.File, "CCompilerSyntaxNodeExpression");
					// Seeds the new script with an empty Eval function body.
					newExpression["Expression"].Value = "function void	Eval()\n{\n}\n";
					newEvolver["Expression"].Value = new HHBaseObjectLink(newExpression.FullName);
				}
				else if (handler == "CParticleEvolver_Field")
				{
					HHBaseObjectField evalator = newEvolver["Evaluator"];
					CreateSamplerCurveIFN(obj, evalator);
					HHBaseObject specificNodes = evalator.Value.BaseObject;
					// The evaluator may already link to another object type or resolve to null, so
					// MinLimits is set only on an actual sampler curve.
					if (specificNodes != null && specificNodes.HandlerName == "CParticleSamplerCurve")
					{
						specificNodes["MinLimits"].Value = new HHBaseObjectVector<float>() { 0, 0, 0, 0 };
					}
				}
				else if (handler == "CParticleEvolver_Spawner")
				{
					HHBaseObjectFile file = obj.File;
					HHBaseObject state = AsyncBaseObjectResult.WaitingNewBaseObject(file, "CParticleState");
					HHBaseObjectField descriptor = newEvolver["Descriptor"];
					HHBaseObject newDescriptor = ParticleDescriptor.NewDescriptor(newEvolver.File, 1, 0.1f);
					descriptor.Value = new HHBaseObjectLink(newDescriptor.FullName);
					
					CreateRendererAction.Execute("CParticleRenderer_Billboard", newDescriptor);
					
					// The States array is read, given the new state's link, and then assigned back
					// to the field.
					HHBaseObjectArrayLink states = newDescriptor["States"].Value as HHBaseObjectArrayLink;
					state["StateName"].Value = "Evolvers";
					states.Add(new HHBaseObjectLink(state.FullName));
					newDescriptor["States"].Value = states;
					
					HHBaseObject evolver = AsyncBaseObjectResult.WaitingNewBaseObject(file, "CParticleEvolver_Physics");
					HHBaseObjectArrayLink evolvers = state["Evolvers"].Value as HHBaseObjectArrayLink;
					evolvers.Add(new HHBaseObjectLink(evolver.FullName));
					state["Evolvers"].Value = evolvers;
				}
				
				// Insertion comes last, after every handler-specific link is set. evolverFieldKey
				// names the field of obj that receives the evolver.
				AbstractNode.InsertParticleNode(obj, newEvolver, evolverFieldKey);
			}
			obj.File.ActionManager.InvokeEndLastTransaction();

		}
	}
}

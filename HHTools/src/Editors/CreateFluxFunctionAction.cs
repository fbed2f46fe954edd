/*
 * Gives an object a new sampler curve as its flux function. Inside one registered transaction it
 * creates a CParticleSamplerCurve in the same file, seeds the curve's limits, values and tangents,
 * and links the object's FluxFunction field to it.
 */
using System.Windows;
using ICSharpCode.AvalonEdit;
using HHTools.Data;
using HHTools.Utils;

namespace HHTools.Editors
{
	public class CreateFluxFunctionAction
	{
		public static void Execute(HHBaseObject baseObject)
		{
			HHBaseObjectFile file = baseObject.File;
			file.ActionManager.CreateAndRegisterGlobalTransaction("NewFluxFunction", "Added new flux function");
			HHBaseObject sampler = AsyncBaseObjectResult.WaitingNewBaseObject(file, "CParticleSamplerCurve");
			sampler["MinLimits"].Value = new HHBaseObjectVector<float>() { 0, 0, 0, 0 };
			sampler["FloatValues"].Value = new HHBaseObjectVector<float>() { 1, 1 };
			sampler["FloatTangents"].Value = new HHBaseObjectVector<float>() { 0, 0, 0, 0 };
			HHBaseObjectField flux = baseObject["FluxFunction"];
			// The link holds the curve's full name, so the field points to the sampler created
			// above.
			flux.Value = new HHBaseObjectLink(sampler.FullName);
			file.ActionManager.InvokeEndLastTransaction();
		}
	}
}

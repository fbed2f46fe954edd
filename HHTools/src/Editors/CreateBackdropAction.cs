/*
 * Creates a child object of the given handler type inside one undo transaction. It names the
 * child's layer from the handler name and a count of existing objects of that type. It then
 * appends a link to the child to the parent's list field and ends the transaction.
 */
using System;
using System.Linq;
using System.Windows;

namespace HHTools.Editors
{
	public class CreateBackdropAction
	{
		/// <summary>
		/// Execute the main processing of the action
		/// </summary>
		public static  void Execute(string handlerName, HHBaseObject baseObject, string childListFieldName)
		{
			HHBaseObjectFile file = baseObject.File;
			file.ActionManager.CreateAndRegisterGlobalTransaction("BackDrop_New", "Create a new backdrop", null);

			HHBaseObjectArrayLink backdropLinks = baseObject[childListFieldName].Value as HHBaseObjectArrayLink;

			HHBaseObject newBackDrop = AsyncBaseObjectResult.WaitingNewBaseObject(file, handlerName, null, new Point(0, 0));

			int layerIndex = file.Objects.Count(o => o.HandlerName == handlerName);

			var layerNameParts = handlerName.Split('_');
			// Only a name with exactly one underscore sets the layer name: for example,
			// "Backdrop_Sky" with a count of 3 gives "Sky_3". Other names keep the new object's
			// default layer name.
			if(layerNameParts.Length == 2)
				newBackDrop["LayerName"].Value = layerNameParts[1] + "_" + layerIndex;

			backdropLinks.Add(new HHBaseObjectLink(newBackDrop.FullName));
			baseObject[childListFieldName].Value = backdropLinks;

			file.ActionManager.InvokeEndLastTransaction();
		}
	}
}

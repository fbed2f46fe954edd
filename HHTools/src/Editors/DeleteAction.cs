/*
 * Deletes a node's base object and its internally connected objects, wrapped in one named global
 * transaction.
 */
using HHActions;
namespace HHTools.Editors
{
	public class DeleteAction
	{
		public static void Execute(ParticleNode l)
		{
			l.BaseObject.File.ActionManager.CreateAndRegisterGlobalTransaction("DeleteNode", "Delete node",null);

			l.BaseObject.File.DeleteInternalConnectedObjects(l.BaseObject);

			l.BaseObject.File.ActionManager.InvokeEndLastTransaction();
		}
	}
}

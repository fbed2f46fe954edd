/*
 * Base class for undoable actions: Execute and UnExecute check CanExecute and CanUnExecute, run
 * the subclass's ExecuteCore or UnExecuteCore, and move ExecuteCount up or down. Serialize builds
 * an "Action" element and keeps the document and node only while ProtectedSerialize fills in
 * attributes. GetActionFromXmlNode reads the Type attribute and passes the node to the matching
 * loader.
 */
using System.Xml;
using HHTools.BaseObjects;

namespace HHActions
{
	public abstract class AbstractAction : IAction
	{
		protected string		ActionName;
		protected string		ActionDescription;
		protected bool			_IsUndoable;
		
		#region "Serialize"
		
		/// <summary>
		/// These are set only while Serialize runs, so AddXmlAttribute works only when called from
		/// ProtectedSerialize.
		/// </summary>
		private XmlNode		ActionNode = null;
		private XmlDocument	XmlDoc = null;
		
		#endregion

		#region Interface IAction

		/// <summary>
		/// Net count of executions. With the default CanExecute it only moves between 0 and 1:
		/// Execute raises it to 1 and UnExecute lowers it back to 0.
		/// </summary>
		protected int			ExecuteCount { get; set; } = 0;
		public int				ActionID { get; set; }
		bool					mAllowToMergeWithPrevious = true;

		public System.DateTime DateTime { get; set; }

		public AbstractAction()
		{
			DateTime = System.DateTime.Now;
		}
		
		public string GetActionName()	{ return ActionName; }
		public string GetActionDescription() { return ActionDescription; }

		public virtual void				Execute()
		{
			if (CanExecute() == false)
				return;

			this.ExecuteCore();
			this.ExecuteCount++;
			return;
		}

		public bool		IsUndoable()
		{
			return _IsUndoable;
		}

		public virtual void		UnExecute()
		{
			if (CanUnExecute() == false)
				return;

			this.UnExecuteCore();
			this.ExecuteCount--;
			return;
		}

		/// <summary>
		/// After one Execute the count is 1, so CanExecute is false and CanUnExecute is true; a
		/// second Execute does nothing.
		/// </summary>
		public virtual bool		CanExecute()
		{
			return ExecuteCount == 0;
		}

		public virtual bool		CanUnExecute()
		{
			return !CanExecute();
		}

		/// <summary>
		/// By default nothing merges; subclasses can override this to absorb a following action.
		/// </summary>
		public virtual bool		TryToMerge(IAction followingAction)
		{
			return false;
		}
		public bool AllowToMergeWithPrevious
		{
			get { return mAllowToMergeWithPrevious; }
			set { mAllowToMergeWithPrevious = value; }
		}

		#endregion

		public abstract void	ProtectedSerialize();

		protected void			AddXmlAttribute(string name, string value)
		{
			var attr = XmlDoc.CreateAttribute(name);
			attr.Value = value;
			this.ActionNode.Attributes.Append(attr);
		}

		protected abstract void ExecuteCore();
		protected abstract void UnExecuteCore();

		/// <summary>
		/// The node and document must be stored before ProtectedSerialize so AddXmlAttribute can
		/// reach them, and both are cleared once the node is appended.
		/// </summary>
		public void Serialize(XmlDocument doc, XmlNode current)
		{
			this.ActionNode = doc.CreateElement("Action");
			this.XmlDoc = doc;
			this.ProtectedSerialize();
			current.AppendChild(this.ActionNode);
			this.XmlDoc = null;
			this.ActionNode = null;
		}
		/// <summary>
		/// The first registered file, or its path, goes to each loader, so at least one file must
		/// be registered. A Type value that matches no case is ignored.
		/// </summary>
		public static void GetActionFromXmlNode(XmlNode node, ActionManager actionManager)
		{
			var typeStr	= node.Attributes["Type"].Value;
			var doc		= actionManager.RegisteredFiles[0];
			switch (typeStr)
			{
				case "DeleteField":
					HHTools.BaseObjects.Actions.ActionDeleteObject.GetActionFromXmlNodeSpecialized(node, doc.Path);
					break;

				case "NewObject":
					HHTools.BaseObjects.Actions.ActionNewObject.GetActionFromXmlNodeSpecialized(node, doc);
					break;

				case "SetField":
					HHTools.BaseObjects.Actions.ActionSetField.GetActionFromXmlNodeSpecialized(node, doc.Path);
					break;

				case "RenameObject":
					HHTools.BaseObjects.Actions.ActionRenameObject.GetActionFromXmlNodeSpecialized(node, doc.Path);
					break;

				case "SetBaseObjectPosition":
					HHTools.BaseObjects.Actions.ActionSetBaseObjectPosition.GetActionFromXmlNodeSpecialized(node, doc.Path);
					break;

				case "LoadFile":
					HHTools.BaseObjects.Actions.ActionLoadFile.GetActionFromXmlNodeSpecialized(node, actionManager.RegisteredFiles[0]);
					break;

				case "Transaction":
					MultiAction.GetActionFromXmlNodeSpecialized(node, actionManager);
					break;
			}
			return;
		}
	}
}

/*
 * Presents a particle evolver node whose ChildList field holds links to child evolvers, and keeps
 * the editor's child nodes in step with that list. The constructor subscribes UpdateLayout to the
 * field's notifiers and OnDispose removes it, so the two must stay paired. FillProperties rebuilds
 * the child nodes from the links, while drop, detach and paste edit the link list and write a new
 * array back to the field. The IsUpdating flag is shared across these paths, and while it is set
 * UpdateLayout skips the rebuild.
 */
using System;
using System.Collections.Generic;
using HHTools.Utils;
namespace HHTools.Editors {
  public class ParticleEvolverLocalSpace : ParticleEvolver {
    /// <summary>
    /// Bound to the new-evolver action; the handler passed in supplies the published type name used
    /// to create the child.
    /// </summary>
    public DelegateCommand<HHBaseObjectHandler> NewEvolverCommand { get; set; }
    public ParticleEvolverLocalSpace (ParticleEditor ed, ParticleNode parent, ParticleState state, HHBaseObject pEvol) : base(ed, parent, state, pEvol) {
      var childListField = BaseObject["ChildList"];
      childListField.Notifiers += UpdateLayout;
      NewEvolverCommand = new DelegateCommand<HHBaseObjectHandler>(OnNewEvolver);
    }
    public override void OnDispose () {
      HHBaseObjectField childListField = BaseObject["ChildList"];
      childListField.Notifiers -= UpdateLayout;
      base.OnDispose();
    }
    /// <summary>
    /// Handler for ChildList changes. It returns true when it rebuilt the children and false when
    /// the flag was already set, so edits made during a drop or paste don't start a nested rebuild.
    /// </summary>
    public bool UpdateLayout (object o) {
      if (IsUpdating()==false) {
        SetIsUpdating(true);
        FillProperties();
        SetIsUpdating (false);
        return true;
      }
      return false;
    }
    public override void FillProperties () {
      // Each link yields exactly one entry, in list order. A link with no target object adds null,
      // so positions still match the ChildList indices.
      List<AbstractNode> childs = new List<AbstractNode> ();
      HHBaseObjectArrayLink children = BaseObject["ChildList"].Value;
      foreach (HHBaseObjectLink link in children) {
        ParticleEvolver child;
        if (link.BaseObject == null) {
          child = null;
        } else if (link.BaseObject.IsTypeOf("CParticleEvolver_Spawner")) {
          child = new ParticleEvolverTrail (m_Editor, this, m_State, link.BaseObject);
          (child as ParticleEvolverTrail).FillProperties();
        } else if (link.BaseObject.IsTypeOf("CParticleEvolver_Script")) {
          child = new ParticleEvolverScript (m_Editor, this, m_State, link.BaseObject);
          (child as ParticleEvolverScript).FillProperties();
        } else if (link.BaseObject.IsTypeOf("CParticleEvolver_Field")) {
          child = new ParticleEvolverSpline (m_Editor, this, m_State, link.BaseObject);
          (child as ParticleEvolverSpline).FillProperties();
        } else if (link.BaseObject.IsTypeOf("CParticleEvolver_Collisions")) {
          child = new ParticleEvolverCollisions (m_Editor, this, m_State, link.BaseObject);
          (child as ParticleEvolverCollisions).FillProperties();
        } else if (link.BaseObject.IsTypeOf("CParticleEvolver_Attractor")) {
          child = new ParticleEvolverAttractor (m_Editor, this, m_State, link.BaseObject);
          (child as ParticleEvolverAttractor).FillProperties();
        } else if (link.BaseObject.IsTypeOf("CParticleEvolver_Projection")) {
          child = new ParticleEvolverProjection (m_Editor, this, m_State, link.BaseObject);
          (child as ParticleEvolverProjection).FillProperties();
        } else if (link.BaseObject.IsTypeOf("CParticleEvolver_Physics")) {
          child = new ParticleEvolverPhysics (m_Editor, this, m_State, link.BaseObject);
          (child as ParticleEvolverPhysics).FillProperties();
        } else if (link.BaseObject.IsTypeOf("CParticleEvolver_SpatialInsertion")) {
          child = new ParticleEvolverSpatialInsertion (m_Editor, this, m_State, link.BaseObject);
          (child as ParticleEvolverSpatialInsertion).FillProperties();
        } else if (link.BaseObject.IsTypeOf("CParticleEvolver_Flocking")) {
          child = new ParticleEvolverFlocking (m_Editor, this, m_State, link.BaseObject);
          (child as ParticleEvolverFlocking).FillProperties();
        } else if (link.BaseObject.IsTypeOf("CParticleEvolver_LimitDistance")) {
          child = new ParticleEvolverLimitDistance (m_Editor, this, m_State, link.BaseObject);
          (child as ParticleEvolverLimitDistance).FillProperties();
        } else {
          child = new ParticleEvolver (m_Editor, this, m_State, link.BaseObject);
        }
        childs.Add (child);
      }
      ReplaceChilds (childs);
    }
    public override bool DetachNode (AbstractNode nodeToDetach) {
      var draggedObject = nodeToDetach.BaseObject;

      var links = BaseObject["ChildList"].Value as HHBaseObjectArrayLink;
      // Removes every link to the detached object, not only the first, then assigns a new array
      // rather than the edited list.
      links.RemoveAll(l=>l.BaseObject == draggedObject);

      BaseObject["ChildList"].Value = new HHBaseObjectArrayLink(links);
      return true;
    }
    public override bool OnDropNode (AbstractNode draggedNode, int index) {
      var node = draggedNode as ParticleEvolver;
      SetIsUpdating(true);
      using (new Scope()) {
        if (node!=null) {
          var draggedObject = node.BaseObject;
          draggedObject.File.ActionManager.CreateAndRegisterGlobalTransaction ("Drop", "Drag&dropped node " + draggedObject.Name);
          // The old parent removes its link first. When the node is dragged within this same node,
          // the RemoveAll below then finds nothing left to remove.
          draggedNode.ParentNode.DetachNode (draggedNode);
          var links = BaseObject["ChildList"].Value as HHBaseObjectArrayLink;
          links.RemoveAll(l=>l.BaseObject==draggedObject);
          // Indices past the end append, and an index equal to Count also appends through Insert.
          // For example, with two links, index 5 adds the link at position 2.
          if (index > links.Count) {
            links.Add(new HHBaseObjectLink(draggedObject.FullName));
          } else {
            links.Insert(index, new HHBaseObjectLink(draggedObject.FullName));
          }
          BaseObject["ChildList"].Value = new HHBaseObjectArrayLink(links);
          draggedObject.File.ActionManager.InvokeEndLastTransaction ();
          SetIsUpdating(false);
          return true;
        }
      }
      SetIsUpdating(false);
      return false;
    }
    private void OnNewEvolver (HHBaseObjectHandler h) {
      EvolverHelper.NewEvolver(BaseObject,"ChildList",h.PublishedName);
    }
    public override void OnPaste(int index) {
      SetIsUpdating(true);
      BaseObject.File.ActionManager.CreateAndRegisterGlobalTransaction("Paste","Pasted a ParticleEvolver from clipboard content");
      using (new Scope()) {
        var file = BaseObject.File;
        var text = System.Windows.Clipboard.GetText();
        List<HHBaseObject> objs = AsyncBaseObjectMergeFileResult.WaitingMergeFiles(file, text);
        bool hasBeenPasted = false;
        foreach (HHBaseObject obj in objs) {
          // Only merged objects whose handler name starts with CParticleEvolver and that no other
          // object references are inserted.
          if (obj.HandlerName.StartsWith("CParticleEvolver") && obj.ReferencingObjects.Count==0) {
            AbstractNode.InsertParticleNode (this.BaseObject, obj, "ChildList", index);
            if (obj.HandlerName.Contains("Spawner")) {
              HHBaseObjectArrayLink arr = BaseObject["ChildList"].Value as HHBaseObjectArrayLink;
              // A negative index means the node was appended, so the new spawner is the last link:
              // with three links, index becomes 2. Any later objects in this loop then use that
              // index.
              if (index < 0) {
                index = arr.Count-1;
              }
              (arr[index].BaseObject).Name = FindNextPasteName(file,"Trail_1", this);
            }
            hasBeenPasted = true;
          }
        }
        // When nothing qualified, every merged object is deleted so none of them remain in the
        // file.
        if (hasBeenPasted == false) {
          objs.ForEach(b=>b.Delete());
        }
      };
      BaseObject.File.ActionManager.InvokeEndLastTransaction();
      SetIsUpdating(false);
    }
  }
}

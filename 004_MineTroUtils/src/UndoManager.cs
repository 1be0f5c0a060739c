/*
 * Records undo steps as SimpleAction delegates in nested groups and replays them. BeginGroup
 * pushes a group whose parent is the previously open group. EndGroup pops it and either merges its
 * actions into the parent or, at top level, files it on the done or undone list, depending on
 * whether the manager is recording, undoing or redoing. Undo and Redo take the newest group, open
 * a fresh group, and invoke the taken group's actions newest first. Actions registered while they
 * run land in the fresh group, which becomes the opposite entry. Changed is raised after the lists
 * are updated.
 */
namespace MineTro.Utils {
  using System;
  using System.Xml.Serialization;
  using System.Collections.Generic;
  using MineTro.Utils.Collections.Generic;

  [Serializable]
  public class UndoManagerGroup : IDisposable {
    private string name;
    /// <summary>
    /// Created on the first Add; null stands for an empty group, which Count and Undo both handle.
    /// </summary>
    private List<SimpleAction> edits;

    private UndoManagerGroup parent;

    // should only be called by UndoManager
    internal UndoManager owner;
    internal UndoManagerGroup(UndoManager owner, UndoManagerGroup aParent) {
      this.owner=owner;
      parent=aParent;
    }

    internal UndoManagerGroup Parent {
      get {
        return parent;
      }
    }
    internal void Undo() {
      if (edits==null) {
        return;
      }
      // Walks backwards so the most recent change is reverted first. If an action throws, the
      // entries not yet reached stay in the list.
      int i=edits.Count;
      while (i-->0) {
        // invoke then remove, to ensure everything is invoked
        // even if an exception occurs while invoking
        edits[i].Invoke();
        edits.RemoveAt(i);
      }
    }
    public string Name {
      get {
        return name;
      }
      internal set {
        name=value;
      }
    }
    internal int Count {
      get {
        return (edits==null)?0:edits.Count;
      }
    }
    internal int GroupingLevel {
      get {
        // Counts this group and its ancestors: a group opened inside two outer groups returns 3.
        return parent==null?1:1+parent.GroupingLevel;
      }
    }
    /// <summary>
    /// The child's actions go after this group's own, so undoing replays the child's first. An
    /// empty child is dropped, and its name is taken only when this group has none.
    /// </summary>
    internal void Add(UndoManagerGroup umg) {
      if (umg==null || umg.edits==null || umg.edits.Count==0) return;

      if (edits==null) {
        edits=new List<SimpleAction>();
      }
      edits.AddRange(umg.edits);
      if(string.IsNullOrEmpty(Name)){
        Name=umg.Name;
      }
    }
    internal void Add(SimpleAction edit) {
      if (edits==null) {
        edits=new List<SimpleAction>();
      }
      edits.Add(edit);
    }
    // compacts our array list or whatever
    internal void Trim() {
      if (edits!=null) {
        edits.TrimExcess();
      }
    }

    // syntax sugar for owner.EndGroup(this);
    public void Dispose() {
      // EndGroup closes the manager's innermost open group, so disposing works as intended only in
      // nesting order.
      if (owner!=null) {
        owner.EndGroup(this);
      }
    }
  }

  [Serializable]
  public class UndoManager : IUndoSource {
    /// <summary>
    /// Both lists hold top-level groups oldest first; the last entry of done is the next undo, and
    /// the last entry of undone is the next redo.
    /// </summary>
    private List<UndoManagerGroup> done=new List<UndoManagerGroup>();
    private List<UndoManagerGroup> undone=new List<UndoManagerGroup>();

    [NonSerialized]
    private ReversedReadOnlyList<UndoManagerGroup> userDone;
    [NonSerialized]
    private ReversedReadOnlyList<UndoManagerGroup> userUndone;
    [NonSerialized]
    private Status status;
    [NonSerialized]
    private UndoManagerGroup currentGroup;
    /// <summary>
    /// Counts nested BeginDisableRegistration calls; registration is enabled only at zero.
    /// </summary>
    private int registrationEnabled;
    /// <summary>
    /// -1 means no limit on the number of stored groups.
    /// </summary>
    private int maxEvent=-1;

    public UndoManagerGroup BeginGroup() {
      return BeginGroup((string)null);
    }
    public UndoManagerGroup BeginGroup(string name) {
      currentGroup=new UndoManagerGroup(this,currentGroup);
      currentGroup.Name=name;
      return currentGroup;
    }
    public void EndGroup() {
      EndGroup(currentGroup);
    }
    /// <summary>
    /// The argument is not used: the group that ends is always currentGroup, the innermost open
    /// one.
    /// </summary>
    public void EndGroup(UndoManagerGroup group) {
      if (currentGroup==null) {
        throw new InvalidOperationException();
      }
      UndoManagerGroup ending=currentGroup;
      ending.Trim();

      currentGroup=ending.Parent;
      if (currentGroup!=null) {
        // just glue ending to the current group
        currentGroup.Add(ending);
      } else if (ending.Count==0) { // nothing was in the group...
        return;
      } else {
        // add it to our undo or redo list
        switch (status) {
          case Status.None:
            undone.Clear(); // forget about the future!
            done.Add(ending);
            break;
          // While undoing, the new group holds the actions that will redo the step, so it goes to
          // undone. While redoing, it goes back to done.
          case Status.Undoing:
            undone.Add(ending);
            break;
          case Status.Redoing:
            done.Add(ending);
            break;
        }
        CullOld();
        OnChanged();
      }
    }
    public void Add(SimpleAction undo) {
      Add((string)null, undo);
    }
    public void Add(string actionName, SimpleAction undo) {
      if (!RegistrationEnabled) {
        // this really shows an erroneous bit of code, since
        // someone started this registration but isn't done yet...
        return;
      }
      if (undo==null) {
        throw new ArgumentNullException("undo");
      }
      // Wrapping the single action in its own group means that inside an open group it merges
      // there. Otherwise it becomes one undo step of its own.
      UndoManagerGroup umg=BeginGroup(actionName);
      currentGroup.Add(undo);
      EndGroup(umg);
    }
    public void Clear() {
      currentGroup=null;
      done.Clear();
      undone.Clear();
      currentGroup=null;
      OnChanged();
    }

    /// <summary>
    /// Gets or sets the maximum count.
    /// -1 indicates there is no max count;
    /// 0 indicates that there is no undo capability.
    /// </summary>
    /// <value>The maximum number of undo's and redo's that should be stored</value>
    public int MaximumCount {
      get {
        return maxEvent;
      }
      set {
        if (value<-1)
          throw new ArgumentOutOfRangeException("value");
        if (maxEvent==value)
          return;
        maxEvent=value;
        CullOld();
        if (maxEvent==0) OnChanged();
      } // set
    }// MaximumCount property

    private void CullOld() {
      if (maxEvent==-1) return;
      // Removes the oldest entries from the front: a limit of 3 with 5 done groups drops the first
      // 2.
      if (maxEvent<done.Count) {
        done.RemoveRange(0,done.Count-maxEvent);
      }
      if (maxEvent<undone.Count) {
        undone.RemoveRange(0,undone.Count-maxEvent);
      }
    }
    /// <summary>
    /// Reverts the actions of the open group without closing it. A temporary group gathers anything
    /// registered during the rollback, and it is discarded when currentGroup is restored in
    /// finally. After a successful rollback the open group remains and is empty.
    /// </summary>
    public void Rollback() {
      if (currentGroup==null) {
        throw new InvalidOperationException();
      }
      if (RegistrationEnabled) {
        UndoManagerGroup savedCurrent=currentGroup;
        Status oldStatus=status;
        currentGroup=null;
        status=Status.Redoing;
        try {
          BeginGroup(savedCurrent.Name);
          savedCurrent.Undo();
        } catch {
          // in an undefined state...
          Clear();
          throw;
        } finally {
          currentGroup=savedCurrent;
          status=oldStatus;
        }
      } // if reg enabled
    }
    public void Undo() {
      // While a group is open, Undo rolls that group back instead of taking a step from history.
      if (currentGroup!=null) {
        Rollback();
        return;
      }
      if (done.Count==0) {
        return;
      }
      status=Status.Undoing;
      UndoManagerGroup what=done[done.Count-1];
      // The group is removed before its actions run, so a failure never leaves it in done.
      done.RemoveAt(done.Count-1);
      try {
        // With status Undoing, actions registered by the replayed actions collect in this group,
        // and EndGroup files it on undone.
        UndoManagerGroup been=BeginGroup(what.Name);
        what.Undo();
        EndGroup(been);
        OnChanged();
      } catch {
        // uh oh.  can't say where
        Clear();
        throw;
      } finally {
        // Runs even on failure, so the manager is back to recording with no open group.
        currentGroup=null;
        status=Status.None;
      }
    }
    public void Redo() {
      // Unlike Undo, Redo refuses to run while a group is open.
      if (currentGroup!=null) {
        throw new InvalidOperationException();
      }
      if (undone.Count==0) {
        return;
      }
      status=Status.Redoing;
      UndoManagerGroup what=undone[undone.Count-1];
      undone.RemoveAt(undone.Count-1);
      try {
        UndoManagerGroup been=BeginGroup(what.Name);
        // A redo entry was itself recorded as undo actions during an Undo, so replaying it uses
        // the same Undo call.
        what.Undo();
        EndGroup(been);
        OnChanged();
      } catch {
        // uh oh.  can't say where
        Clear();
        throw;
      } finally {
        currentGroup=null;
        status=Status.None;
      }
    }
    public bool RegistrationEnabled {
      get {
        return registrationEnabled==0;
      }
    }
    public void BeginDisableRegistration() {
      // Nestable: each call must be matched by one EndDisableRegistration before Add records
      // again.
      registrationEnabled++;
    }
    public void EndDisableRegistration() {
      if (registrationEnabled==0) {
        throw new InvalidOperationException();
      }
      registrationEnabled--;
    }
    public int GroupingLevel {
      get {
        return currentGroup==null?0:currentGroup.GroupingLevel;
      }
    }

    public bool IsUndoing {
      get {
        return status==Status.Undoing;
      }
    }
    public bool IsRedoing {
      get {
        return status==Status.Redoing;
      }
    }
    public bool IsUndoingOrRedoing {
      get {
        switch (status) {
          case Status.Undoing:
          case Status.Redoing:
            return true;
          default:
            return false;
        }
      }
    }

    // returns a silly class that responds to count
    public ReversedReadOnlyList<UndoManagerGroup> Undos {
      get {
        if (userDone==null) {
          userDone=new ReversedReadOnlyList<UndoManagerGroup>(done);
        }
        return userDone;
      }
    }
    public bool CanUndo {
      get { return Undos.Count>0; }
    }

    public ReversedReadOnlyList<UndoManagerGroup> Redos {
      get {
        if (userUndone==null) {
          userUndone=new ReversedReadOnlyList<UndoManagerGroup>(undone);
        }
        return userUndone;
      }
    }
    public bool CanRedo {
      get { return Redos.Count>0; }
    }

    public event EventHandler Changed;

    protected virtual void OnChanged() {
      if (Changed!=null) {
        Changed(this,EventArgs.Empty);
      }
    }

    //-------------
    public static bool HasUndoManager(IUndoSource target) {
      // The static helpers accept any IUndoSource and do nothing when it has no manager.
      // BeginGroup then returns null and EndGroup ignores a null group, so paired calls need no
      // checks.
      return target!=null && target.UndoManager!=null;
    }
    public static void Add(IUndoSource target, SimpleAction undo) {
      Add(target,null,undo);
    }
    public static void Add(IUndoSource target, string actionName, SimpleAction undo) {
      if (HasUndoManager(target)) {
        target.UndoManager.Add(actionName,undo);
      }
    }
    public static UndoManagerGroup BeginGroup(IUndoSource target) {
      return BeginGroup(target,null);
    }
    public static UndoManagerGroup BeginGroup(IUndoSource target, string name) {
      if (HasUndoManager(target)) {
        return target.UndoManager.BeginGroup(name);
      } else {
        return null;
      }
    }
    public static void EndGroup(IUndoSource target, UndoManagerGroup umg) {
      if (umg!=null && HasUndoManager(target)) {
        target.UndoManager.EndGroup(umg);
      }
    }
    public static void EndGroup(IUndoSource target) {
      if (HasUndoManager(target)) {
        target.UndoManager.EndGroup();
      }
    }
    /// <summary>
    /// Returning itself lets a manager be passed directly to the static helpers.
    /// </summary>
    UndoManager IUndoSource.UndoManager {
      get { return this; }
    }
    private enum Status {
      None,
      Undoing,
      Redoing
    }
  }
}

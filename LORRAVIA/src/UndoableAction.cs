using System;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using System.Windows.Media.Media3D;
using System.Collections.Generic;


namespace LORRAVIA
{
    /// <summary>
    /// A command pattern of sorts that may be associated with user actions that open/write files and results. 
    /// This class extends <seealso cref="DispatcherObject"/> to designate that this class's functions
    /// ***must*** execute on the main <see cref="System.Windows.Threading.Dispatcher"/>.
    /// 
    /// In addition to the implementations of <see cref="Do"/> and <see cref="Undo"/>, the
    /// doer of the action may specify additional actions to perform with <see cref="PreActions"/>/<see cref="PostActions"/>.
    /// <see cref="PreActions"/> are <see cref="UndoableAction.Do"/> and <see cref="PostActions"/> are <see cref="UndoableAction.Do"/>
    /// prior to performing this action after it is added to an <seealso cref="IUndoableActionManagerBase.UndoableActions"/>,
    /// and prior to the action being removed from <seealso cref="IUndoableActionManagerBase.UndoableActions"/> upon undo. PreActions
    /// and PostActions are executed inside a <seealso cref="Executable"/> enclosure and will not cause the hosting <seealso cref="UndoableAction"/> to be
    /// added to the Undo stack themselves. 
    /// 
    /// The UndoableAction also specifies which parts of the project it affects. This allows it to be associated with
    /// instances of <seealso cref="IUndoableEventGenerator"/>s to receive event callbacks before and after 
    /// this action occurs in the event an opertion outside this class must be performed. (i.e. a GUI widget should
    /// be updated). For example, preforming an undo/redo on a model should issue a call to update the corresponding 
    /// gui elements.
    /// </summary>
    public abstract class UndoableAction : DispatcherObject, IEquatable<UndoableAction>
    {
        /// <summary>
        /// Functions to call "before" performing the Do/Undo of this action.
        /// </summary>
        public List<UndoableAction> PreActions;

        /// <summary>
        /// Functions to call "after" performing the Do/Undo of this action.
        /// </summary>
        public List<UndoableAction> PostActions;

        /// <summary>
        /// If true, the end user should be prompted with a yes or no message check box during the undo process to 
        /// re-evaluate the outcome of this action if the manager is configured to allow. For example, when pushing many
        /// checkbox state changes onto the undo stack on a big project, it may make sense to check the  undoing actions that involve
        /// the entire model as a whole and not the small flag. In a case like that, set this flag to false.
        /// </summary>
        public bool ComputeValid;

        #region Public_Methods

        /// <summary>
        /// Perform the action inside a dispatchercall.
        /// </summary>
        public abstract bool Do();

        /// <summary>
        /// Undo the action inside a dispatchercall.
        /// </summary>
        public abstract bool Undo();

        /// <summary>
        /// Each construction gets a new ID. Equality and hashing rely on it, so two actions with
        /// the same Name are still distinct.
        /// </summary>
        public UndoableAction(string name)
        {
            Name = name;
          
            ID = Guid.NewGuid().ToString();
            PreActions = new List<UndoableAction>();

            Affects = new Dictionary<string, bool>();
            // Every action is marked as affecting "Project" by default. Derived classes add or
            // clear other keys.
            Affects["Project"] = true;
            PostActions = new List<UndoableAction>();
            // Defaults to true, so the action takes part in the undo-time prompt unless a subclass
            // turns it off.
            ComputeValid = true;
        }


        #endregion

        #region Public_Properties

        /// <summary>
        /// Unique Identifier for this action.
        /// </summary>
        public string ID { get; protected set; }

        /// <summary>
        /// Never set in this base class, so it stays null unless a subclass assigns it.
        /// </summary>
        public string Log { get; protected set; }

        public string Name { get; protected set; }

        public Dictionary<string, bool> Affects;

        /// <summary>
        /// Adding automatic pre and post actions is performed only once for each <seealso cref="UndoableAction"/> regardless of the number of times it is
        /// pushed and pulled from <seealso cref="IUndoableActionManagerBase.UndoableActions"/>. If it was previously performed to pre and 
        /// post actions already (i.e. <seealso cref="LORRAVIA_Model.protected_FixupActions"/> was performed), then another call 
        /// to add those automatic pre and post action will be ignored if <seealso cref="UndoableAction"/> was pushed and pulled
        /// back and forth from undo-redo repeatedly.
        /// </summary>
        public bool AddedAutomaticPreActions { get; set; }

        /// <summary>
        /// Tracked on its own, apart from AddedAutomaticPreActions, so the pre and post fix-ups are
        /// each added at most once.
        /// </summary>
        public bool AddedAutomaticPostActions { get; set; }

        #endregion

        #region IEquatable

        /// <summary>
        /// Equality based solely on UndoableActions' unique ID.
        /// </summary>
        /// <param name="a"></param>
        /// <returns></returns>
        public bool Equals(UndoableAction a)
        {
            
            // Null arguments, and actions whose ID is null, are never equal to anything.
            if (a?.ID == null)
                return false;
            // Reference check before the string comparison. Both operands are UndoableAction, so
            // this is reference equality.
            if (this == a)
                return true;
          
            // Ordinal string comparison of the two IDs. Object.Equals(object) is not overridden,
            // so non-generic callers still get reference equality.
            return (a?.ID != null) && (this.ID.Equals(a.ID));
        }
        public override int GetHashCode()
        {
            // Consistent with Equals(UndoableAction). Throws if a subclass has set ID to null.
            return this.ID.GetHashCode();
        }

        #endregion
    }


    /// <summary>
    /// Records an originator's state before and after a change. The caller captures oldState before
    /// modifying, and the first Do captures the new state after the change has already been
    /// applied.
    /// </summary>
    public class UndoableMementoAction<T> : UndoableAction where T : IMementoOriginator
    {
        private readonly T refToModify;
        private IMemento _newState;
        private IMemento _oldState;

        /// <summary>
        /// Only the old state is taken here. The new state cannot be known until the first Do.
        /// </summary>
        public UndoableMementoAction(T toPerformOn, IMemento oldState, string actionName) : base(actionName)
        {
            refToModify = toPerformOn;
            _oldState = oldState;
        }
       
        /// <summary>
        /// Separates the first Do, which records, from later Dos, which are redo and restore.
        /// </summary>
        private bool firstRun = true;
        public override bool Do()
        {
            if (firstRun)
            {
                // The first Do does not apply anything. It assumes the object already holds the
                // new state and only captures it, so the modification must happen before the
                // action is first performed.
                _newState = refToModify.GetMemento();
                firstRun = false;
            }
            else
            {
                // A redo restores the state captured on the first Do.
                refToModify.RestoreFromMemento(_newState);
            }

            return true;
        }

        public override bool Undo()
        {
            // Restores the state passed to the constructor. Calling Undo before any Do still
            // works, because oldState is set at construction.
            refToModify.RestoreFromMemento(_oldState);
            return true;
        }
    }
}

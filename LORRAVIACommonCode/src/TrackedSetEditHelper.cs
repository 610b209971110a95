/*
 * Lets a UI edit a StateTrackedSet as a local list of view models, then turns the edits into one
 * combined action. The constructor converts each current item into a view model marked clean with
 * its original position. The IList members change only the local vmsByIndex and raise
 * CollectionChanged. An item becomes edited through the bind callback, while anything inserted,
 * added or assigned through the indexer is marked added. BuildAction compares vmsByIndex with the
 * set and appends removals, then edits and insertions; nothing in the set changes until the
 * returned context is run.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using AppAPI;

namespace LORRAVIA.CommonCode
{
    public class TrackedSetEditHelper<TModel,TViewModel> : INotifyCollectionChanged, IList<TViewModel>
    {
        StateTrackedSet<TModel> editSet;
        Func<TModel, TViewModel> modelToVM;
        Func<TViewModel, TModel> vmToModel;
        /// <summary>
        /// Both maps are filled only in the constructor, for the set's starting items. View models
        /// added later are not in them.
        /// </summary>
        private Dictionary<TViewModel, ITrackableSetItem<TModel>> viewModelToSetItemMap = new();
        
        private Dictionary<ITrackableSetItem<TModel>, TViewModel> setItemToViewModel= new();
        
        private class ItemState
        {
            public enum eItemState
            {
                clean,
                edited,
                added
            }

            public TViewModel VM;
            public eItemState state;
            /// <summary>
            /// Position in the set when the helper was built, or -1 for items added through the
            /// list.
            /// </summary>
            public int originalIndex= -1;

            /// <summary>
            /// bind receives the view model and a callback to call when it changes. Only the
            /// constructor passes bind, so added items are never bound.
            /// </summary>
            public ItemState(TViewModel VM, eItemState state, int originalIndex = -1, Action<TViewModel, Action> bind = null)
            {
                this.VM = VM;
                this.state = state;
                this.originalIndex = originalIndex;
                
                if (bind != null)
                    bind.Invoke(VM, HandleVMBecameEdited);
            }

            /// <summary>
            /// Only clean items move to edited. Added items stay added, so BuildAction inserts them
            /// instead of updating them.
            /// </summary>
            private void HandleVMBecameEdited()
            {
                if (state == eItemState.clean)
                {
                    state = eItemState.edited;
                }
            }
            
        
        }

        List<ItemState> vmsByIndex = new();

        public TrackedSetEditHelper(StateTrackedSet<TModel> editSet,
            Func<TModel, TViewModel> modelToVM, 
            Func<TViewModel, TModel> vmToModel,
            Action<TViewModel, Action> bindToVMBecameEdited
            
            )
        {
            this.editSet = editSet;
            this.modelToVM = modelToVM;
            this.vmToModel = vmToModel;

            var i = 0;
            foreach (var model in editSet.GetAllTrackedStates)
            {
                var viewModel = modelToVM.Invoke(model.Value);
                viewModelToSetItemMap.Add(viewModel, model);
                setItemToViewModel.Add(model,viewModel);
                vmsByIndex.Add(new ItemState(viewModel, ItemState.eItemState.clean,i++, bindToVMBecameEdited));
            }
        }

        public bool TryGetModelFromVM(TViewModel vm, out ITrackableSetItem<TModel> model)
        {
            return viewModelToSetItemMap.TryGetValue(vm, out model);
        }
        public IStateChangingActionContext BuildAction()
        {
            IStateChangingActionContext ret = null;

            {
                // First pass: an original item whose originalIndex no entry in vmsByIndex still
                // holds was removed or replaced. insertIndex counts only kept items, because each
                // removal runs before the next and shifts later items down. Example: starting with
                // A,B,C and dropping B and C gives Remove(1) twice, and after the first one C sits
                // at index 1.
                var insertIndex = 0;
                var originalIndex = 0;
                foreach (var model in editSet.GetAllTrackedStates)
                {
                    if (vmsByIndex.Any(x => x.originalIndex == originalIndex))
                    {
                        insertIndex++;
                    }
                    else
                    {
                        var elementToAdd = editSet.Remove(insertIndex);
                        ret = ret == null ? elementToAdd : ret.Append(elementToAdd);
                    }
                    ++originalIndex;
                }
            }
            
            // Second pass, appended after all removals: newInsertIndex counts every entry, so an
            // added item is inserted at its position in vmsByIndex, and clean items produce
            // nothing. The result is null when there is nothing to do.
            var newInsertIndex = 0;
            foreach (var item in vmsByIndex)
            {
                switch (item.state)
                {
                    case ItemState.eItemState.edited:
                        // Looks up by view model; only view models built from the set are edited.
                        var editedAction = viewModelToSetItemMap[item.VM].SetState(vmToModel.Invoke(item.VM));
                        ret = ret == null ? editedAction : ret.Append(editedAction);
                    break;
                    case ItemState.eItemState.added:
                        var insertAction = editSet.Insert(ProtoReference<TModel>.Create(vmToModel.Invoke(item.VM)), newInsertIndex);
                        ret = ret == null ? insertAction : ret.Append(insertAction);
                    break;
                }

                newInsertIndex++;
            }
            return ret;
           }

        //INotifyCollectionChanged
        public event NotifyCollectionChangedEventHandler CollectionChanged;


        //ICollection
        public int Count => vmsByIndex.Count;
        public bool IsReadOnly => false;
        public TViewModel this[int index]
        {
            get => vmsByIndex[index].VM;
            // Replaces the view model with a new added item, so the old one is removed and the new
            // one inserted at this position.
            set
            {
                var oldVM = vmsByIndex[index].VM;
                vmsByIndex[index] = new ItemState(value, ItemState.eItemState.added);
                CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace, value, oldVM, index));
            }
        }

        /// <summary>
        /// Uses Object.Equals, so a null argument matches a null view model.
        /// </summary>
        public int IndexOf(TViewModel item)
        {
            return vmsByIndex.FindIndex(x=>Object.Equals(x.VM, item));
        }

        public void Insert(int index, TViewModel item)
        {
            // The new entry is marked added with no original index.
            vmsByIndex.Insert(index,new ItemState(item, ItemState.eItemState.added));
            CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, item,index));
        }

        public void RemoveAt(int index)
        {
            // Dropping an entry that came from the set also drops its originalIndex, which
            // BuildAction turns into a removal.
            var itemToRemove = vmsByIndex[index];
            vmsByIndex.RemoveAt(index);
            CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, itemToRemove.VM,index));
        }

        public void Add(TViewModel item)
        {
            vmsByIndex.Add(new ItemState(item, ItemState.eItemState.added));
            CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, item, vmsByIndex.Count-1));
        }

        public void Clear()
        {
            // After clearing, BuildAction removes every original item.
            vmsByIndex.Clear();
            CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        public bool Contains(TViewModel item)
        {
            return vmsByIndex.Any(x => x.VM.Equals(item));
        }

        public void CopyTo(TViewModel[] array, int arrayIndex)
        {
            // Writes Count entries starting at arrayIndex, so the array needs that much room.
            foreach (var item in vmsByIndex)
            {
                array[arrayIndex++] = item.VM;
            }
        }

        public bool Remove(TViewModel item)
        {
            var indexToRemove = IndexOf(item);
            if (indexToRemove == -1)
                return false;
            vmsByIndex.RemoveAt(indexToRemove);
            CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, item, indexToRemove));
            return true;
        }

        public IEnumerator<TViewModel> GetEnumerator()
        {
            return vmsByIndex.Select(x => x.VM).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}

using System;
using System.Collections.Generic;
using System.Linq;

namespace StereonetRender.BaseRender
{
    /// <summary>
    /// Dictionary-based resolver - maintains explicit map of business entities to views.
    /// Wraps the existing dictionary-based logic in our IBusinessEntityResolver abstraction.
    /// </summary>
    class DictionaryResolver : IBusinessEntityResolver
    {
        private readonly Dictionary<object, ISelectableEntity2DView> _businessEntityToViewMap = new();
        private readonly SelectionManager2D _selectionManager;

        public DictionaryResolver(SelectionManager2D selectionManager)
        {
            _selectionManager = selectionManager;
        }

        /// <summary>
        /// Null keys are skipped because the dictionary would throw; a repeated entity replaces its
        /// earlier view.
        /// </summary>
        public void Register(object businessEntity, ISelectableEntity2DView view)
        {
            if (businessEntity != null)
                _businessEntityToViewMap[businessEntity] = view;
        }

        public void Unregister(object businessEntity)
        {
            if(businessEntity is not null)
                _businessEntityToViewMap.Remove(businessEntity);
        }

        /// <summary>
        /// Throws on a null entity, unlike Register and Unregister.
        /// </summary>
        public ISelectableEntity2DView? ResolveView(object businessEntity)
        {
            return _businessEntityToViewMap.TryGetValue(businessEntity, out var view) ? view : null;
        }

        /// <summary>
        /// Evaluated lazily, so selection state is read at enumeration time, not at call time.
        /// </summary>
        public IEnumerable<object> GetSelectedBusinessEntities()
        {
            // Filter by IsViewSelected to only return entities that are actually selected
            return _businessEntityToViewMap
                .Where(kvp => _selectionManager.IsViewSelected(kvp.Value))
                .Select(kvp => kvp.Key);
        }
    }

    /// <summary>
    /// Type-based resolver - always resolve managed types to a single collection view.
    /// Used for collection views like PoleCollectionSelectionView that handle entire collections.
    /// </summary>
    class TypeBasedCollectionResolver : IBusinessEntityResolver
    {
        private readonly Type _managedType;
        private readonly ISelectableCollectionView2D _collectionView;

        public TypeBasedCollectionResolver(Type managedType, ISelectableCollectionView2D collectionView)
        {
            _managedType = managedType ?? throw new ArgumentNullException(nameof(managedType));
            _collectionView = collectionView ?? throw new ArgumentNullException(nameof(collectionView));
        }

        /// <summary>
        /// Matches subclasses too, but still asks the view, so a pole of the right type from
        /// another collection resolves to null.
        /// </summary>
        public ISelectableEntity2DView? ResolveView(object businessEntity)
        {
            // Always resolve managed types to the collection view that manages them
            if (businessEntity != null && _managedType.IsAssignableFrom(businessEntity.GetType()))
            {
                return _collectionView.OwnsEntity(businessEntity) ? _collectionView : null;                              
            }
            return null;
        }

        public IEnumerable<object> GetSelectedBusinessEntities()
        {
            return _collectionView.GetSelectedBusinessEntities();
        }
        
        /// <summary>
        /// Compares by identity, so an equal but distinct view does not count.
        /// </summary>
        public bool ManagesCollectionView(ISelectableCollectionView2D collectionView) => ReferenceEquals(_collectionView, collectionView);
    }

}

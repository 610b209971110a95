/*
 * Keeps one group of visibility objects in a set and hands them back, either all of them or all
 * but a given member.
 */
using System.Collections.Generic;
using System.Linq;
using LORRAVIA.CommonCode;

namespace DipsProject.ViewModels
{
    public class GroupedVisibilityObjectManager : IVisibilityObjectManager
    {
        /// <summary>
        /// Because this is a HashSet, adding an object that is already present does nothing, and
        /// removing one that is absent does nothing either.
        /// </summary>
        private readonly HashSet<IVisibilityObject> _visibilityObjects = [];
        public void Add(IVisibilityObject obj)
        {
            _visibilityObjects.Add(obj);
        }

        public void Remove(IVisibilityObject obj)
        {
            _visibilityObjects.Remove(obj);
        }

        public IEnumerable<IVisibilityObject> GetAllGroupedObjects()
        {
            // Returns the set itself rather than a copy, so a caller sees later Add and Remove
            // calls.
            return _visibilityObjects;
        }

        public IEnumerable<IVisibilityObject> GetAllGroupedObjects(IVisibilityObject obj, bool includeSelf = false)
        {
            // With includeSelf false, each member that Equals obj is filtered out; if obj isn't in
            // the set, every member comes back.
            return includeSelf ? _visibilityObjects : _visibilityObjects.Where(x => !Equals(x, obj));
        }
    }
}

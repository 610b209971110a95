/*
 * Keeps a tree of string-valued RFCIDNode and property-valued LORRAVIAPropertyNode nodes with a
 * movable cursor, so callers can build the tree by ID and then walk it step by step. Each add
 * issues the next integer ID and marks the ID-to-node map stale, and EnsureTreeFinalized rebuilds
 * that map from the root before any lookup by ID, so lookups see nodes added since. The navigation
 * methods move currentNode in place and pass over nodes whose filter byte shares a bit with the
 * tree filter. Subtrees are merged by deep copy, so the copies get fresh IDs from this tree.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace LORRAVIA
{
    public class LORRAVIAPropertyTree
    {
        /// <summary>
        /// Maps nodeID to node; it is only current while isTreeFinalized is true, because adds
        /// change the tree without updating it.
        /// </summary>
        private Dictionary<Int32, LORRAVIATreeNode> nodeFinder = new Dictionary<int, LORRAVIATreeNode>();

        /// <summary>
        /// Each add returns the current value and then increments it.
        /// </summary>
        private Int32 nextNodeID;
        private LORRAVIATreeNode rootNode;
        /// <summary>
        /// This cursor is shared by every navigation method and moved in place, so a caller that
        /// needs its position back must save and restore it, as GetContentNodeCount does.
        /// </summary>
        private LORRAVIATreeNode currentNode;
        private bool isTreeFinalized;
        /// <summary>
        /// Mask of filters to hide; a node is skipped when its own filter byte shares any bit with
        /// it, so 0 hides nothing.
        /// </summary>
        private byte treeFilter;

        public LORRAVIAPropertyTree(String rootNodeValue)
        {
            // The root takes ID 0 and parent ID -1, which the navigation methods use to recognise
            // the root.
            this.rootNode = new RFCIDNode(rootNodeValue, 0, nextNodeID++, -1, 0);
            this.currentNode = rootNode;
            this.treeFilter = 0;
        }

        public LORRAVIAPropertyTree(IRFCProperty rootNodeValue)
        {
            this.rootNode = new LORRAVIAPropertyNode(rootNodeValue, 0, nextNodeID++, -1, 0);
            this.currentNode = rootNode;
            this.treeFilter = 0;
        }

        public LORRAVIAPropertyTree(IRFCProperty rootNodeValue, String variableName)
        {
            this.rootNode = new LORRAVIAPropertyNode(rootNodeValue, variableName, 0, nextNodeID++, -1, 0);
            this.currentNode = rootNode;
            this.treeFilter = 0;
        }

        public LORRAVIAPropertyTree(LORRAVIATreeNode newRootNode)
        {
            this.rootNode = newRootNode;
            this.currentNode = rootNode;
            this.treeFilter = 0;
            // The map is built first so the highest ID already present is known, and new IDs start
            // one above it: a tree holding IDs 0, 3 and 7 issues 8 next.
            this.EnsureTreeFinalized();
            this.nextNodeID = nodeFinder.Keys.Max() + 1;
        }

        #region add nodes
        /// <summary>
        /// The caller built the node with this.nextNodeID, so returning the post-incremented value
        /// hands back exactly that node's ID.
        /// </summary>
        private int AddNodeToRoot(LORRAVIATreeNode newNode)
        {
            this.isTreeFinalized = false;
            rootNode.children.Add(newNode);
            return nextNodeID++;
        }

        protected int AddNodeToRoot(String newNodeValue, byte filter)
        {
            // The child index is the root's current child count, i.e. the slot the node takes when
            // appended; sibling navigation relies on childID matching that slot.
            RFCIDNode newNode = new RFCIDNode(newNodeValue, rootNode.children.Count, this.nextNodeID, rootNode.nodeID, filter);
            return AddNodeToRoot(newNode);
        }
        protected int AddNodeToRoot(IRFCProperty newNodeValue, byte filter)
        {
            LORRAVIAPropertyNode newNode = new LORRAVIAPropertyNode(newNodeValue, rootNode.children.Count, this.nextNodeID, rootNode.nodeID, filter);
            return AddNodeToRoot(newNode);
        }
        public int AddNodeToRoot(String newNodeValue, eLORRAVIAPropertyTreeFilters filter = eLORRAVIAPropertyTreeFilters.NONE)
        {
            return this.AddNodeToRoot(newNodeValue, (byte)filter);
        }
        public int AddNodeToRoot(IRFCProperty newNodeValue, eLORRAVIAPropertyTreeFilters filter = eLORRAVIAPropertyTreeFilters.NONE)
        {
            return this.AddNodeToRoot(newNodeValue, (byte)filter);
        }
        public int AddNodeToRoot(String newNodeValue, LORRAVIAFilter filter)
        {
            return this.AddNodeToRoot(newNodeValue, filter.filter);
        }
        public int AddNodeToRoot(IRFCProperty newNodeValue, LORRAVIAFilter filter)
        {
            return this.AddNodeToRoot(newNodeValue, filter.filter);
        }

        public void AddSubTreeToRoot(LORRAVIAPropertyTree subTree)
        {
            this.AddSubTreeAsChild(rootNode.nodeID, subTree);
        }

        protected int AddNodeAsChild(int parentID, String newNodeValue, byte filter)
        {
            
            // The map is rebuilt first so a parent added since the last rebuild can still be found
            // by ID.
            this.EnsureTreeFinalized();
            if (nodeFinder.ContainsKey(parentID))
            {
                LORRAVIATreeNode parent = nodeFinder[parentID];
                
                this.isTreeFinalized = false;
                parent.children.Add(new RFCIDNode(newNodeValue, parent.children.Count, nextNodeID, parent.nodeID, filter));
                return nextNodeID++;
            }
            else
            {
                // An unknown parent ID adds nothing and yields -1.
                return -1;
            }
        }
        protected int AddNodeAsChild(int parentID, IRFCProperty newNodeValue, string variableName, byte filter)
        {
            EnsureTreeFinalized();
            if (nodeFinder.ContainsKey(parentID))
            {
                LORRAVIATreeNode parent = nodeFinder[parentID];
                
                isTreeFinalized = false;
                parent.children.Add(new LORRAVIAPropertyNode(newNodeValue, variableName, parent.children.Count, this.nextNodeID, parent.nodeID, filter));
                return this.nextNodeID++;
            }
            else
            {
                return -1;
            }
        }
        
        public int AddNodeAsChild(int parentID, string newNodeValue, eLORRAVIAPropertyTreeFilters filter = eLORRAVIAPropertyTreeFilters.NONE)
        {
            return this.AddNodeAsChild(parentID, newNodeValue, (byte)filter);
        }

        public int AddNodeAsChild(int parentID, IRFCProperty newNodeValue, string variableName, eLORRAVIAPropertyTreeFilters filter = eLORRAVIAPropertyTreeFilters.NONE)
        {
            return this.AddNodeAsChild(parentID, newNodeValue, variableName, (byte)filter);
        }

        public int AddNodeAsChild(int parentID, string newNodeValue, LORRAVIAFilter filter)
        {
            return this.AddNodeAsChild(parentID, newNodeValue, filter.filter);
        }

        public int AddNodeAsChild(int parentID, IRFCProperty newNodeValue, string variableName, LORRAVIAFilter filter)
        {
            return this.AddNodeAsChild(parentID, newNodeValue, variableName, filter.filter);
        }
        public void AddSubTreeAsChild(int parentID, LORRAVIAPropertyTree subTree)
        {
            // Resets the subtree's cursor and copies from its root, so that root itself becomes a
            // new child of parentID.
            LORRAVIATreeNode subTreeRoot = subTree.SetRootNodeAsCurrent();
            AddNodeAsChild(parentID, subTreeRoot);
        }
        /// <summary>
        /// Recursive deep copy. Each copied child is attached under the ID just issued for its
        /// copied parent. Nodes of any other LORRAVIATreeNode type are dropped along with their
        /// descendants.
        /// </summary>
        public void AddNodeAsChild(int parentID, LORRAVIATreeNode node)
        {
            int newParentID = -1;
            RFCIDNode treeNode = node as RFCIDNode;
            if (treeNode != null)
            {
                newParentID = AddNodeAsChild(parentID, treeNode.nodeValue, treeNode.filter);
            }
            else
            {
                LORRAVIAPropertyNode propertyNode = node as LORRAVIAPropertyNode;
                if (propertyNode != null)
                {
                    newParentID = AddNodeAsChild(parentID, propertyNode.nodeValue, propertyNode.thisVariableName, propertyNode.filter);
                }
                else
                {
                    return;
                }
            }
            
            foreach (LORRAVIATreeNode child in node.children)
            {
                AddNodeAsChild(newParentID, child);
            }
        }
        #endregion
        #region filters
        public void SetFilter(eLORRAVIAPropertyTreeFilters newFilter)
        {
            this.treeFilter = (byte)newFilter; 
        }
        protected bool CheckFilter(byte nodeFilter)
        {
            // True means hide: treeFilter 0b0110 and node filter 0b0010 give 0b0010, non-zero, so
            // the node is skipped; a node filter of 0 is never hidden.
            return (nodeFilter & this.treeFilter) != 0;
        }
        #endregion
        #region tree navigation

        private void EnsureTreeFinalized()
        {
            if (!isTreeFinalized)
            {
                this.nodeFinder.Clear();
                this.AddNodeToMap(this.rootNode);
                this.isTreeFinalized = true;
            }
        }

        private void AddNodeToMap(LORRAVIATreeNode node)
        {
            // Indexer assignment instead of Add, so a repeated nodeID overwrites the earlier entry
            // rather than throwing.
            nodeFinder[node.nodeID] = node;
            foreach (LORRAVIATreeNode childNode in node.children)
            {
                AddNodeToMap(childNode);
            }
        }

        public bool MoveCurrentToParent()
        {
            this.EnsureTreeFinalized();
            if (currentNode.parentID != -1)
            {
                currentNode = nodeFinder[currentNode.parentID];
                return true;
            }
            else
            {
                return false;
            }
        }

        public bool IsCurrentNodeLeaf()
        {
            // The root counts as neither leaf nor branch, even with no children.
            return !IsCurrentNodeRoot() && (!currentNode.children.Any());
        }

        public bool IsCurrentNodeBranch()
        {
            return !IsCurrentNodeRoot() && (currentNode.children.Any());
        }

        public bool IsCurrentNodeRoot()
        {
            this.EnsureTreeFinalized();
            return currentNode.parentID == -1;
        }

        public bool IsParentNodeRoot()
        {
            this.EnsureTreeFinalized();
            // The parentID >= 0 test makes the root answer false before nodeFinder is ever indexed
            // with -1.
            return currentNode.parentID >= 0 && nodeFinder[currentNode.parentID].parentID == -1;
        }

        /// <summary>
        /// Advances one step in pre-order over the whole tree: node, its children, then its next
        /// sibling. fromChild is true when the cursor has just climbed back from a node's last
        /// child, so that node is not entered again; reaching the root ends the walk with null and
        /// the cursor on the root.
        /// </summary>
        public LORRAVIATreeNode GetNextContentNode(bool fromChild = false)
        {
            
            this.EnsureTreeFinalized();
            if (currentNode.children.Any() && !fromChild)
            {
                currentNode = currentNode.children[0];
            }
            else if (currentNode.parentID != -1)
            {
                // childID is the node's slot in its parent's list, so with 3 children the node at
                // slot 2 has no next sibling and the cursor climbs.
                if (nodeFinder[currentNode.parentID].children.Count > currentNode.childID + 1)
                {
                    currentNode = nodeFinder[currentNode.parentID].children[currentNode.childID + 1];
                }
                else
                {
                    currentNode = nodeFinder[currentNode.parentID];
                    if (currentNode.parentID == -1)
                    {
                        return null;
                    }
                    return GetNextContentNode(true);
                }
            }

            // The recursive call runs with fromChild false, so a hidden node's children are still
            // visited; only the node itself is passed over.
            if (CheckFilter(currentNode.filter))
            {
                return GetNextContentNode();
            }

            return currentNode;
        }

        public LORRAVIATreeNode GetCurrentNode()
        {
            return currentNode;
        }

        public LORRAVIATreeNode GetRootNode()
        {
            return rootNode;
        }

        /// <summary>
        /// Walks the whole tree from the root and restores the cursor afterwards. The count starts
        /// at 0, and the loop adds one per node reached until the cursor returns to the root.
        /// Filtered nodes are not counted.
        /// </summary>
        public int GetContentNodeCount()
        {
            int count = 0;
            LORRAVIATreeNode origNode = this.currentNode;
            if (SetRootNodeAsCurrent() == null)
            {
                return 0;
            }
            this.GetNextContentNode();
            // For root with children A (which has child B) and C, the cursor visits A, B and C,
            // then returns to the root, giving 3.
            while (!this.IsCurrentNodeRoot())
            {
                count += 1;
                this.GetNextContentNode();
            }
            // Restored so counting does not disturb a walk in progress.
            this.currentNode = origNode;
            return count;
        }

        public LORRAVIATreeNode SetRootNodeAsCurrent()
        {
            this.currentNode = rootNode;
            return rootNode;
        }

        public LORRAVIATreeNode SetParentAsCurrent()
        {
            this.EnsureTreeFinalized();
            // On the root the cursor stays put, unlike MoveCurrentToParent, which reports false.
            if (!this.IsCurrentNodeRoot())
            {
                currentNode = nodeFinder[currentNode.parentID];
            }
            return currentNode;
        }

        /// <summary>
        /// Steps into the first child, or to the next sibling when there are no children, but never
        /// climbs: at the end of a run of siblings it returns null. Paired with GetNextSiblingNode
        /// it visits one level below the cursor.
        /// </summary>
        public LORRAVIATreeNode GetNextNodeInSubTree()
        {
            this.EnsureTreeFinalized();
            if (currentNode.children.Any())
            {
                currentNode = currentNode.children[0];
            }
            else
            {
                if (currentNode.parentID == -1)
                {
                    return null;
                }
                if (nodeFinder[currentNode.parentID].children.Count > currentNode.childID + 1)
                {
                    currentNode = nodeFinder[currentNode.parentID].children[currentNode.childID + 1];
                }
                else
                {
                    return null;
                }
            }
            // A hidden node is stepped over the same way, into its first child or else on to its
            // next sibling.
            if (CheckFilter(currentNode.filter))
            {
                return GetNextNodeInSubTree();
            }
            
            return currentNode;
        }

        /// <summary>
        /// When the run of siblings ends, the cursor is left on the parent and null is returned, so
        /// a later call continues with the parent's own next sibling.
        /// </summary>
        public LORRAVIATreeNode GetNextSiblingNode()
        {
            this.EnsureTreeFinalized();
            if (IsCurrentNodeRoot())
            {
                return null;
            }
            if (nodeFinder[currentNode.parentID].children.Count > currentNode.childID + 1)
            {
                currentNode = nodeFinder[currentNode.parentID].children[currentNode.childID + 1];
            }
            else
            {
                // When the parent is hidden, running out of its children does not end the run: the
                // search climbs and continues among the parent's siblings.
                if (CheckFilter(nodeFinder[currentNode.parentID].filter))
                {
                    currentNode = nodeFinder[currentNode.parentID];
                    return GetNextSiblingNode();
                }
                currentNode = nodeFinder[currentNode.parentID];
                return null;
            }
            
            if (CheckFilter(currentNode.filter))
            {
                return GetNextSiblingNode();
            }
            
            return currentNode;
        }

        #endregion


        
    }
}

using System;
using System.Collections.Generic;

namespace LORRAVIA
{
    /// <summary>
    /// A node of a LORRAVIAPropertyTree. childID is the node's index in its parent's children,
    /// nodeID its ID in the tree, parentID the parent's ID (-1 for the root), and filter the bits
    /// that hide it when they meet the tree's filter.
    /// </summary>
    public abstract class LORRAVIATreeNode
    {
        public readonly List<LORRAVIATreeNode> children = new List<LORRAVIATreeNode>();
        public readonly int childID;
        public readonly int nodeID;
        public readonly int parentID;
        public readonly byte filter;

        protected LORRAVIATreeNode(int childID, int nodeID, int parentID, byte filter)
        {
            this.childID = childID;
            this.nodeID = nodeID;
            this.parentID = parentID;
            this.filter = filter;
        }
    }

    /// <summary>
    /// A node naming a property (or a group label) of the backing class it is under.
    /// </summary>
    public class RFCIDNode : LORRAVIATreeNode
    {
        public readonly String nodeValue;

        public RFCIDNode(String nodeValue, int childID, int nodeID, int parentID, byte filter)
            : base(childID, nodeID, parentID, filter)
        {
            this.nodeValue = nodeValue;
        }
    }

    /// <summary>
    /// A node holding a nested property object; the nodes under it name members of that object.
    /// </summary>
    public class LORRAVIAPropertyNode : LORRAVIATreeNode
    {
        public readonly IRFCProperty nodeValue;
        public readonly string thisVariableName;

        public LORRAVIAPropertyNode(IRFCProperty nodeValue, int childID, int nodeID, int parentID, byte filter)
            : this(nodeValue, null, childID, nodeID, parentID, filter)
        {
        }

        public LORRAVIAPropertyNode(IRFCProperty nodeValue, string variableName, int childID, int nodeID, int parentID, byte filter)
            : base(childID, nodeID, parentID, filter)
        {
            this.nodeValue = nodeValue;
            this.thisVariableName = variableName;
        }
    }

    /// <summary>
    /// Filter bits of tree nodes; NONE hides nothing.
    /// </summary>
    [Flags]
    public enum eLORRAVIAPropertyTreeFilters : byte
    {
        NONE = 0,
    }

    /// <summary>
    /// A node filter given as raw bits.
    /// </summary>
    public class LORRAVIAFilter
    {
        public byte filter;
    }

    /// <summary>
    /// A property object that describes its properties as a tree for display, validation and
    /// statistics.
    /// </summary>
    public interface IRFCProperty
    {
        LORRAVIAPropertyTree buildTree(IStagedProject project);
    }

    /// <summary>
    /// A property object that keeps the spread settings of its statistical properties by name.
    /// </summary>
    public interface IRFCStatsProperty
    {
        StatsDictionary GetStatsMap();
    }

    public class StatsDictionary : Dictionary<string, StatsDistribution>
    {
    }

    /// <summary>
    /// Display settings of a property: its label, its allowed range (as "[min, max)", where a
    /// bound may name another property of the same class) and its unit type.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class DisplayPropertyAttribute : Attribute
    {
        public string displayString;
        public string rangeString;
        public Unit.UnitType unitType;

        public DisplayPropertyAttribute(string displayString, string rangeString = "(-inf, inf)", Unit.UnitType unitType = Unit.UnitType.num)
        {
            this.displayString = displayString;
            this.rangeString = rangeString;
            this.unitType = unitType;
        }
    }
}

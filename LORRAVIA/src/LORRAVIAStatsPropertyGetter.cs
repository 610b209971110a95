/*
 * Collects the statistical settings of a property object and its nested property objects, and
 * rescales their spread when units change. GetAllStatsFromSubTree walks the object's tree one
 * level at a time, recursing into branches and resolving each string leaf as a property name on
 * the current backing object. Each qualifying property yields a new StatsDistribution filled from
 * its value, its attributes and the backing object's stats map; the unit converter writes
 * converted values back into those maps.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using LORRAVIA.PropertyDefinitions;
namespace LORRAVIA
{
    public static class LORRAVIAStatsPropertyGetter
    {
        public static List<StatsDistribution> GetAllStatsProperties(IRFCProperty Property, IStagedProject project)
        {
            // Returns null only for a null Property; otherwise a list, possibly empty.
            if (Property != null)
            {
                
                LORRAVIAPropertyTree tree = Property.buildTree(project);
                tree.SetFilter(eLORRAVIAPropertyTreeFilters.NONE);
                // Starting at the root makes the first GetNextNodeInSubTree step enter the root's
                // first child.
                tree.SetRootNodeAsCurrent();
                return GetAllStatsFromSubTree(Property, tree, project);
            }
            return null;
        }

        /// <summary>
        /// The cursor must sit on the node whose children are wanted. The loop ends when
        /// GetNextSiblingNode runs out of siblings, leaving the cursor back on that node, so a
        /// calling loop resumes with that node's next sibling.
        /// </summary>
        private static List<StatsDistribution> GetAllStatsFromSubTree(IRFCProperty backingClass, LORRAVIAPropertyTree propertyTree, IStagedProject project)
        {
            List<StatsDistribution> returnVal = new List<StatsDistribution>();
            System.Type type = backingClass.GetType();
            for (LORRAVIATreeNode node = propertyTree.GetNextNodeInSubTree(); node != null; node = propertyTree.GetNextSiblingNode())
            {
                if (propertyTree.IsCurrentNodeBranch())
                {
                    //get the new backing class node
                    if (node is LORRAVIAPropertyNode)
                    {
                        LORRAVIAPropertyNode currNode = (LORRAVIAPropertyNode)node;
                        // A property node supplies its own object, so the leaves below it are
                        // looked up on that nested object.
                        returnVal.AddRange(GetAllStatsFromSubTree(currNode.nodeValue, propertyTree, project));
                    }
                    else if (node is RFCIDNode)
                    {
                        //if it is a level below the leaves, we need to recursively get to the leaves and process them
                        returnVal.AddRange(GetAllStatsFromSubTree(backingClass, propertyTree, project));
                    }
                    continue;
                }
                else if (node is RFCIDNode)
                {
                    // Property-node leaves are ignored; a string leaf names a public property on
                    // the backing object's runtime type, and a name with no such property is
                    // skipped.
                    RFCIDNode currNode = node as RFCIDNode;
                    System.Reflection.PropertyInfo pi = backingClass.GetType().GetProperty(currNode.nodeValue);
                    if (!(pi == null))
                    {
                        StatisticalProperty spa = pi.GetCustomAttribute<StatisticalProperty>();
                        if (!(spa == null))
                        {
                            DisplayPropertyAttribute prop = pi.GetCustomAttribute<DisplayPropertyAttribute>();
                            bool isPropDouble = pi.PropertyType == typeof(double);
                            bool isPropDynamicDouble = pi.PropertyType == typeof(DynamicProperty<double>);
                            bool isStatDist = pi.PropertyType == typeof(StatsDistribution);
                            // Other property types carrying the attribute are ignored.
                            if (isStatDist || (isPropDouble || isPropDynamicDouble))
                            {
                                // The result is always a new instance, built from the property's
                                // StatsDistribution value or empty for the double kinds.
                                StatsDistribution stat = isStatDist ? new StatsDistribution((StatsDistribution)pi.GetValue(backingClass)) : new StatsDistribution();

                                stat.prop_name = pi.Name;
                                if (isPropDouble)
                                {
                                    stat.mean = (double)pi.GetValue(backingClass);
                                }
                                else if (isPropDynamicDouble)
                                {
                                    PropertyInfo piAny = pi.PropertyType.GetProperty("data");

                                    PropertyInfo piValue = typeof(StandardProvider<double>).GetProperty("Value");


                                    // The mean is only read when the data member holds a
                                    // StandardProvider<double>; any other provider leaves it as
                                    // constructed.
                                    object any = piAny.GetValue(pi.GetValue(backingClass));

                                    if (any is StandardProvider<double>)
                                    {
                                        stat.mean = (double)piValue.GetValue(any);
                                    }
                                }
                                stat.unitType = pi.GetCustomAttribute<DisplayPropertyAttribute>().unitType;
                                LORRAVIADoubleValidation dv = new LORRAVIADoubleValidation(prop.rangeString, backingClass);

                                stat.rangeMin = dv.getMinValue();
                                stat.rangeMax = dv.getMaxValue();

                                // Spread settings come from the stats map entry keyed by property
                                // name, and backing_class lets the unit converter reach that map
                                // later.
                                if (backingClass is IRFCStatsProperty isb)
                                {

                                    stat.backing_class = isb;

                                    StatsDictionary statsMap = isb.GetStatsMap();
                                    if (statsMap != null)
                                    {
                                        if (statsMap.ContainsKey(pi.Name))
                                        {
                                            StatsDistribution backingStats = statsMap[pi.Name];

                                            stat.dist = backingStats.dist;
                                            stat.set_relative_max(backingStats.get_relative_max());
                                            stat.set_relative_min(backingStats.get_relative_min());
                                            stat.stdv = backingStats.stdv;
                                            stat.isInUse = backingStats.isInUse;
                                        }
                                    }
                                }

                                returnVal.Add(stat);
                            }
                        }
                    }
                }
            }

            return returnVal;
        }
    }
    /// <summary>
    /// Rescales stdv and relative min and max for unit changes; means are not touched.
    /// </summary>
    public static class ConvertUnitsForIRFCStatsProperty
    {
        /// <summary>
        /// Reads the values from the StatsDistribution passed in but stores the converted ones in
        /// the map entry named by prop_name; with no backing_class or no matching entry nothing
        /// changes.
        /// </summary>
        private static void ConvertStatsDistributionMinMaxStdv(StatsDistribution statsDistribution, Units oldUnits, Units newUnits, LORRAVIA.Unit.UnitType unitType)
        {
            //Validate inputs
            IRFCStatsProperty backingClass = statsDistribution?.backing_class;
            if (backingClass == null)
            {
                return;
            }

            //Do the actual conversions
            double newStdv = Units.SpecialConversions(statsDistribution.stdv, oldUnits, newUnits, unitType);
            double newMin = Units.SpecialConversions(statsDistribution.get_relative_min(), oldUnits, newUnits, unitType);
            double newMax = Units.SpecialConversions(statsDistribution.get_relative_max(), oldUnits, newUnits, unitType);


            //Update the stats map with the new converted values
            StatsDictionary statsMap = backingClass.GetStatsMap();
            if (statsMap != null && statsMap.TryGetValue(statsDistribution.prop_name, out StatsDistribution tmpstat))
            {
                tmpstat.stdv = newStdv;
                tmpstat.set_relative_max(newMax);
                tmpstat.set_relative_min(newMin);
            }
        }


        /// <summary>
        /// Returns without change unless both unit sets are given and the property is also an
        /// IRFCProperty; that check also ensures the getter returns a list, not null.
        /// </summary>
        public static void ConvertStatisticalMinMaxStdvToNewUnits(Units oldUnits, Units newUnits, IRFCStatsProperty statsProperty, IStagedProject proj)
        {
            //Validate Inputs
            if (oldUnits == null || newUnits == null || statsProperty == null)
            {
                return;
            }
            if (!(statsProperty is IRFCProperty irfcOfStatsProperty))
            {
                return;
            }

            foreach (StatsDistribution statsDist in LORRAVIAStatsPropertyGetter.GetAllStatsProperties(irfcOfStatsProperty, proj))
            {
                // The owning object, possibly nested, is searched first; with no backing_class the
                // conversion below returns early anyway.
                PropertyInfo propInfo = statsDist.backing_class?.GetType()?.GetProperty(statsDist.prop_name);
                if(propInfo == null)
                    propInfo = statsProperty.GetType().GetProperty(statsDist.prop_name);

                if (propInfo != null)
                {
                    DisplayPropertyAttribute attr = propInfo.GetCustomAttribute<DisplayPropertyAttribute>();


                    // num and time_shift_property_duration are left as they are; every other unit
                    // type is converted.
                    switch (attr.unitType)
                    {
                        case Unit.UnitType.num:
                        case Unit.UnitType.time_shift_property_duration:
                            //No conversion - these are unitless
                            break;
                        default:
                            //This method handles special conversions internally
                            ConvertStatsDistributionMinMaxStdv(statsDist, oldUnits, newUnits, attr.unitType);
                            break;
                    }
                }
            }
        }
    }
}

/*
 * Stores the current poles for a pole entity, wrapping each one as PoleWithExtraData with a
 * placeholder object and a column lookup that returns no value for any column. Each update
 * replaces the whole list, and the clustered update also writes each pole's label into Set for
 * colouring.
 */
using CSharpFunctionalExtensions;
using DipsComputeFlow.Data;
using DipsData.PoleData;
using System.Collections.Generic;
using System.Linq;
using System;
using System.Drawing;

namespace DipsProject.AutomaticClusterAnalysis;

internal class SimplePolesProvider : IPolesProvider
{
    private List<PoleWithExtraData> _poles = new List<PoleWithExtraData>();

    public void UpdatePoles(IEnumerable<Pole> poles)
    {
        _poles = poles
            .Select(p => new PoleWithExtraData(
                p,
                new object(),
                col => Maybe<object>.None))
            .ToList();
    }

    public void UpdatePolesWithClusters(IEnumerable<Pole> poles, int[] clusterLabels, Dictionary<int, Color> clusterColors)
    {
        var poleList = poles.ToList();
        // Labels are paired with poles by index, so a count mismatch is rejected before the stored
        // list is touched.
        if (poleList.Count != clusterLabels.Length)
        {
            throw new ArgumentException("Number of poles must match number of cluster labels");
        }

        _poles = new List<PoleWithExtraData>();

        for (int i = 0; i < poleList.Count; i++)
        {
            var extraData = new PoleWithExtraData(
                poleList[i],
                new object(),
                col => Maybe<object>.None);

            extraData.Set = clusterLabels[i];
            _poles.Add(extraData);
        }
    }

    public IEnumerable<PoleWithExtraData> GetAllPoles()
    {
        // Returns the stored list itself; later updates swap in a new list instead of changing
        // this one.
        return _poles;
    }
}

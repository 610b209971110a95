/*
 * Presents a pole provider to a stereonet renderer as one visible, childless layer named Poles,
 * drawing each pole as a filled circle of scale 5 coloured by its cluster. The colour comes from
 * the dictionary given at construction, looked up by the int cluster ID stored in the pole's Set.
 * Poles without an int Set, or whose ID is missing from the dictionary, are drawn black.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using DipsAPI;
using DipsComputeFlow.Data;
using System.Collections.Generic;
using System.Drawing;
using LORRAVIA.CommonCode;
using DipsData.BearingData;
using DipsProject.ViewModels;
using TrendPlunge = DipsData.BearingData.TrendPlunge;


namespace DipsProject.AutomaticClusterAnalysis;

internal class SimplePoleEntity : ObservableObject, IPoleEntity, IVisibilityObject
{
    private readonly IPolesProvider _polesProvider;
    private readonly Dictionary<int, Color> _clusterColors;

    public SimplePoleEntity(IPolesProvider polesProvider, Dictionary<int, Color> clusterColors = null)
    {
        _polesProvider = polesProvider;
        // The dictionary is held by reference, so entries the caller adds later also affect
        // PoleSettings; passing null makes every pole black.
        _clusterColors = clusterColors ?? new Dictionary<int, Color>();
    }

    public string Name => "Poles";

    public IEnumerable<IVisibilityObject> Children => null;

    public bool IsVisible { get; set; } = true;

    public SymbolDisplaySetting PoleSettings(TrendPlunge p)
    {
        // Only PoleWithExtraData poles whose Set holds an int can take a cluster colour.
        if (p is PoleWithExtraData polData && polData.Set is int clusterID)
        {
            if (_clusterColors.ContainsKey(clusterID))
            {
                return new SymbolDisplaySetting
                {
                    SymbolStyle = eSymbolStyle.Circle,
                    BorderColor = _clusterColors[clusterID],
                    FillColor = _clusterColors[clusterID],
                    IsFill = true,
                    SymbolScale = 5
                };
            }
        }

        return new SymbolDisplaySetting
        {
            SymbolStyle = eSymbolStyle.Circle,
            BorderColor = System.Drawing.Color.Black,
            FillColor = System.Drawing.Color.Black,
            IsFill = true,
            SymbolScale = 5
        };
    }

    public bool ShowPolePlanes => false;

    public IPolesProvider Poles => _polesProvider;
}

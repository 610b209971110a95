/*
 * Holds the display state for a clustered stereonet: poles with per-cluster colours, confidence
 * cones, mean-set poles, a sorted legend, and the cluster colour and mean-set lookups. Callers
 * pass in either unclustered poles through UpdateWithPoles or a full clustering result through
 * UpdateWithClusteredPolesConesAndMeans, and Clear empties the state again. The list properties
 * are replaced whole and announced through explicit OnPropertyChanged calls. Cluster colours come
 * from GetClusterColor, where an override set through SetCustomClusterColor beats the default
 * palette. Overrides must therefore be set before a clustering result is applied if they are to
 * reach the poles and the legend.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Drawing;
using CommunityToolkit.Mvvm.ComponentModel;
using DipsData.PoleData;
using DipsAPI;
using LORRAVIA.CommonCode.Themes;
using DipsData.BearingData;
using LORRAVIA.CommonCode;
using DipsProject.ViewModels;
using Environment = System.Environment;


namespace DipsProject.AutomaticClusterAnalysis;

/// <summary>
/// Mean orientation of one cluster, keyed by ClusterID in the mean-set lookup.
/// </summary>
public record MeanSetInfo(int ClusterID,double MeanDip, double MeanDipDirection);

public partial class AutomaticClusterStereonetVM : ObservableObject
{
    /// <summary>
    /// Backing lists for the read-only properties below; each update swaps in a new list rather
    /// than mutating the old one, so a list a caller already holds stays unchanged.
    /// </summary>
    private List<ColoredPole> _coloredPoles = new List<ColoredPole>();
    private List<ClusterCone> _confidenceCones = new List<ClusterCone>();
    private List<ColoredPole> _meanSetPoles = new List<ColoredPole>();
    /// <summary>
    /// Per-cluster colour overrides; GetClusterColor checks these before the default palette.
    /// </summary>
    private Dictionary<int, Color> _customClusterColors = new Dictionary<int, Color>();
    /// <summary>
    /// Never null, unlike the observable MeanSetInfoLookup, and returned as-is by GetMeanSetInfo.
    /// </summary>
    private Dictionary<int, MeanSetInfo> _meanSetInfoLookup = new Dictionary<int, MeanSetInfo>();

    /// <summary>
    /// The CommunityToolkit source generator turns these fields into PascalCase properties that
    /// raise PropertyChanged when set.
    /// </summary>
    [ObservableProperty]
    private IReadOnlyDictionary<int, MeanSetInfo> meanSetInfoLookup;

    [ObservableProperty]
    private IReadOnlyDictionary<int, Color> clusterColorsLookup;

    public ObservableCollection<ClusterLegendItem> LegendItems { get; } = new();

    [ObservableProperty]
    private bool isLegendVisible = true;

    [ObservableProperty]
    private bool isConfidenceConeVisible = true;

    [ObservableProperty]
    private bool isMeanSetVisible = true;

    /// <summary>
    /// Palette indexed by cluster ID modulo its length; when it is null or empty, ordinary clusters
    /// fall back to black.
    /// </summary>
    private Color[] _defaultClusterColors;

    [ObservableProperty]
    private StereonetProjectionMode projectionMode;

    [ObservableProperty]
    private Stereonet2DDisplayOptions displayOptions;

    private readonly DynamicValue<eOrientationConvention> _reportingConventionDV;
    [ObservableProperty]
    private eOrientationConvention reportingConvention;

    /// <summary>
    /// The reporting convention follows the dynamic value when one is given and otherwise defaults
    /// to StrikeRightDipOrientation; the projection is always lower-hemisphere equal-angle.
    /// </summary>
    public AutomaticClusterStereonetVM(Stereonet2DDisplayOptions displayOptions,
                                       DynamicValue<eOrientationConvention> reportingConventionDV = null,
                                       Color[] defaultClusterColors = null)
    {
        _reportingConventionDV = reportingConventionDV;
        ReportingConvention = reportingConvention;
        _defaultClusterColors = defaultClusterColors;

        if (reportingConventionDV != null)
        {
            _reportingConventionDV = reportingConventionDV;
            ReportingConvention = reportingConventionDV.Value;

            // Keeps ReportingConvention in step with later changes to the dynamic value, so
            // anything bound to it refreshes.
            _reportingConventionDV.ValueChanged += (newValue) =>
                ReportingConvention = newValue;
        }
        else
        {
            ReportingConvention = eOrientationConvention.StrikeRightDipOrientation;
        }

        ProjectionMode = new StereonetProjectionMode()
        {
            HemisphereDrawOption = eHemisphereDrawOption.Lower,
            ProjectionMethodDrawOption =  eProjectionMethodDrawOption.EqualAngle,
        };
        DisplayOptions = displayOptions;
    }


    public IReadOnlyList<ColoredPole> ColoredPoles => _coloredPoles;

    public IReadOnlyList<ColoredPole> MeanSetPoles => _meanSetPoles;

    public IReadOnlyList<ClusterCone> ConfidenceCones => _confidenceCones;

    public void UpdateWithPoles(IEnumerable<Pole> poles)
    {
        // Unclustered poles get one colour that contrasts with the theme and label -1; the cones,
        // mean poles and legend are left as they were.
        Color poleColor = ThemeControl.IsDarkMode() ? Color.White : Color.Black;
        _coloredPoles = poles
            .Select(p => new ColoredPole(p, poleColor, -1))
            .ToList();

        OnPropertyChanged(nameof(ColoredPoles));
    }

    public void UpdateWithClusteredPolesConesAndMeans(
        IEnumerable<Pole> poles,
        int[] clusterLabels,
        IEnumerable<ClusterCone> confidenceCones,
        IEnumerable<ColoredPole> meanSetPoles)
    {
        var poleList = poles.ToList();
        // Labels are matched to poles by position, so the counts must agree.
        if (poleList.Count != clusterLabels.Length)
        {
            throw new ArgumentException($"Number of poles ({poleList.Count}) must match number of labels ({clusterLabels.Length})");
        }

        var clusterColors = new Dictionary<int, Color>();
        // Each distinct label is resolved to a colour only once; e.g. with an eight-colour palette
        // and no override, label 10 takes palette entry 10 % 8 = 2.
        var uniqueClusters = new HashSet<int>(clusterLabels);

        foreach (var cluster in uniqueClusters)
        {
            clusterColors[cluster] = GetClusterColor(cluster);
        }

        _coloredPoles = new List<ColoredPole>();
        for (int i = 0; i < poleList.Count; i++)
        {
            var color = clusterColors[clusterLabels[i]];
            _coloredPoles.Add(new ColoredPole(poleList[i], color, clusterLabels[i]));
        }

        _confidenceCones = confidenceCones.ToList();
        _meanSetPoles = meanSetPoles.ToList();

        // The legend and ClusterColorsLookup show the same colours as the poles because all three
        // read clusterColors.
        UpdateLegend(clusterLabels, clusterColors);
        ClusterColorsLookup = clusterColors;

        // The list properties have no setters, so their change notifications are raised by hand.
        OnPropertyChanged(nameof(ColoredPoles));
        OnPropertyChanged(nameof(ConfidenceCones));
        OnPropertyChanged(nameof(MeanSetPoles));
    }

    public void Clear()
    {
        _coloredPoles = new List<ColoredPole>();
        _confidenceCones = new List<ClusterCone>();
        _meanSetPoles = new List<ColoredPole>();
        LegendItems.Clear();
        // Both lookups go back to null, but custom colours and the dictionary returned by
        // GetMeanSetInfo are kept.
        MeanSetInfoLookup = null;
        ClusterColorsLookup = null;
        OnPropertyChanged(nameof(ColoredPoles));
        OnPropertyChanged(nameof(ConfidenceCones));
        OnPropertyChanged(nameof(MeanSetPoles));
    }

    private void UpdateLegend(int[] clusterLabels, Dictionary<int, Color> clusterColors)
    {
        LegendItems.Clear();

        // Legend entries are sorted by ascending cluster ID, so outliers (-1) come before cluster
        // 0.
        var uniqueClusters = clusterLabels.Distinct().OrderBy(c => c);
        foreach (var cluster in uniqueClusters)
        {
            LegendItems.Add(new ClusterLegendItem(cluster, clusterColors[cluster]));
        }
    }
    /// <summary>
    /// Precedence is custom override first, then -1 as grey, then the excluded-data label as black,
    /// then the palette entry.
    /// </summary>
    public Color GetClusterColor(int clusterID)
    {
        // Check for custom color first
        if (_customClusterColors.TryGetValue(clusterID, out Color customColor))
        {
            return customColor;
        }

        // Fall back to default colors
        if (clusterID == -1)
        {
            return Color.FromArgb(140, 140, 140);
        }

        if (clusterID == AutomaticClusterAnalysisMissingData.ExcludedMissingDataLabel)
        {
            return Color.Black;
        }

        if (_defaultClusterColors == null || _defaultClusterColors.Length == 0)
            return Color.Black;

        return _defaultClusterColors[clusterID % _defaultClusterColors.Length];
    }

    /// <summary>
    /// Same fallback chain as GetClusterColor but without custom overrides, giving the colour a
    /// cluster has without them.
    /// </summary>
    public Color GetDefaultSchemeColor(int clusterID)
    {
        if (clusterID == -1)
        {
            return Color.FromArgb(140, 140, 140);
        }

        if (clusterID == AutomaticClusterAnalysisMissingData.ExcludedMissingDataLabel)
        {
            return Color.Black;
        }

        if (_defaultClusterColors == null || _defaultClusterColors.Length == 0)
            return Color.Black;

        return _defaultClusterColors[clusterID % _defaultClusterColors.Length];
    }

    public void SetCustomClusterColor(int clusterID, Color color)
    {
        // Only records the override; existing poles, legend and lookup pick it up when a
        // clustering result is next applied.
        _customClusterColors[clusterID] = color;
    }

    public void ClearCustomColors()
    {

        _customClusterColors.Clear();

        // Update the lookup
        if (ClusterColorsLookup != null)
        {
            // Rebuilds the lookup for the same cluster IDs so that it shows palette colours now
            // that the overrides are gone.
            var updatedColors = new Dictionary<int, Color>();
            foreach (var kvp in ClusterColorsLookup)
            {
                updatedColors[kvp.Key] = GetClusterColor(kvp.Key);
            }
            ClusterColorsLookup = updatedColors;
        }
    }
    public bool HasCustomColor(int clusterID)
    {
        return _customClusterColors.ContainsKey(clusterID);
    }

    public void RestoreDefaultColors(Color[] newDefaultColors)
    {
        // Replaces the palette and drops every override; ClusterColorsLookup is not rebuilt here.
        _defaultClusterColors = newDefaultColors;

        _customClusterColors.Clear();
    }

    public void UpdateMeanSetInfo(Dictionary<int, MeanSetInfo> meanSetInfo)
    {
        // With a null argument, GetMeanSetInfo returns an empty dictionary while MeanSetInfoLookup
        // becomes null.
        _meanSetInfoLookup = meanSetInfo ?? new Dictionary<int, MeanSetInfo>();
        MeanSetInfoLookup = meanSetInfo;
    }

    public Dictionary<int, MeanSetInfo> GetMeanSetInfo()
    {
        return _meanSetInfoLookup;
    }

    public class ClusterLegendItem
    {
        public ClusterLegendItem(int clusterID, Color color)
        {
            ClusterID = clusterID;
            // The excluded-data label is matched before -1; other IDs are shown one-based, so
            // cluster 0 reads "Cluster 1".
            ClusterLabel = clusterID switch
            {
                AutomaticClusterAnalysisMissingData.ExcludedMissingDataLabel => "Excluded data",
                -1 => "Outliers",
                _ => $"Cluster {clusterID + 1}"
            };
            Color = color;
            // Hex string in ARGB order; e.g. the outlier grey FromArgb(140, 140, 140) has alpha
            // 255 and gives #FF8C8C8C.
            ColorHex = $"#{color.A:X2}{color.R:X2}{color.G:X2}{color.B:X2}";
        }

        public int ClusterID { get; }
        public string ClusterLabel { get; }
        public Color Color { get; }
        public string ColorHex { get; }
    }
}

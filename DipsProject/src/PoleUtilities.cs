/*
 * Builds per-pole functions that choose a display symbol, and generates synthetic joint
 * orientations. For symbols by column, the settings and the chosen column are resolved once, and a
 * closure is returned that symbolises each pole. The qualitative path maps the pole's value, as a
 * string, to a legend symbol by category. The quantitative path fixes a value range from a custom
 * range or from all poles, bins each value with QuantitativeBinningHelper, and hands out legend
 * symbols in order to the below-range slot, the bins and the above-range slot. Synthetic joints
 * are generated set by set with a seeded generator and packed into an OrientationDataSet that has
 * a text column for the set.
 */
using DipsAPI;
using DipsComputeFlow.Data;
using DipsData.BearingData;
using DipDipDirection = DipsData.BearingData.DipDipDirection;
using LORRAVIA.CommonCode;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace DipsProject;

public static class SymbolicPoleHelper
{
	/// <summary>
	/// Fallback selector that returns null for every pole, used when no column or no usable column
	/// type is available.
	/// </summary>
	private static Func<PoleWithExtraData, SymbolDisplaySetting> invalidAssignment => p => null;
	public static Func<PoleWithExtraData, SymbolDisplaySetting> GetSymbolicMode(SymbolicSettings symbolicSettings, IProvideProcessedDipsData processedData)
	{
		return GetSymbolicMode(symbolicSettings.QualitativeQuantitativeAnalysisSettings, symbolicSettings.LegendSymbols, processedData);
	}
	static Func<PoleWithExtraData, SymbolDisplaySetting> GetSymbolicMode(QualitativeQuantitativeAnalysisSettings settings, List<SymbolDisplaySetting> legendSymbols, IProvideProcessedDipsData processedData)
	{

		// get the selected column
		if (settings.SelectedColumn is null)
			return invalidAssignment;

		// get the column data
		IColumnVM column = ((IProvideColumnData)processedData).GetColumnFromDescriptor(settings.SelectedColumn.Value);
		if (column is null)
			return invalidAssignment;

		if (settings.AnalysisType == eAnalysisType.Qualitative)
		{
			// Each pole's value is turned into a string and looked up in a map built from the
			// allocated categories.
			StringIfyingColumnVM stringifier = new StringIfyingColumnVM(column);
			Func<string, SymbolDisplaySetting> helperMap = GetQualLegend(settings.AllocatedItems, legendSymbols);
			return p =>
			{
				string data = stringifier.GetDataFromPole(p);
				return helperMap(data);
			};

		}
		else
		{
			var numericCol = NumericColumnVM.TryConvertToNumericColumnVM(column);
			// A column that cannot be converted to numeric gives an empty value list, which
			// without a custom range yields the full double range.
			var allPoleData = numericCol is null ? new() : (processedData.GetAllPoles()
				.Select(p => numericCol.GetDataFromPole(p))
				.Where(v => v.HasValue)
				.Select(v => v.Value).ToList());
			var numBins = settings.NumBins;

			// logarithmic bins only take positive values
			if (settings.Logarithmic)
				allPoleData = allPoleData.Where(v => v > 0).ToList();

			// Get the range
			(double min, double max, bool useBelowMin, bool useAboveMax) = DetermineRangeAndBinUsage(settings, allPoleData, numBins, settings.Logarithmic);

			// Get the binning helper
			QuantitativeBinningHelper binningHelper = new(min, max, numBins, settings.Logarithmic);

			(var colors, var belowMinSymbol, var aboveMaxSymbol, var otherSymbol) = GetQuantitativeSymbols(settings, legendSymbols, useBelowMin, useAboveMax);

			// Return function that uses the centralized binning helper
			if (column is IColumnVM<double> dCol)
			{
				// Range, helper and symbols are captured once, so each call only categorises a
				// single value.
				return p =>
				{
					double data = dCol.GetDataFromPole(p);
					var binResult = binningHelper.CategorizeValue(data);

					return binResult.Category switch
					{
						BinCategory.BelowMin => useBelowMin ? belowMinSymbol : otherSymbol,
						BinCategory.AboveMax => useAboveMax ? aboveMaxSymbol : otherSymbol,
						BinCategory.Other => otherSymbol,
						BinCategory.NormalBin => binResult.BinIndex >= 0 && binResult.BinIndex < colors.Length
							? colors[binResult.BinIndex]
							: colors[0], // fallback
						_ => otherSymbol
					};
				};
			}
			else if (column is IColumnVM<double?> dColNullable)
			{
				return p =>
				{
					double? data = dColNullable.GetDataFromPole(p);
					// A pole with no value gets the transparent no-symbol marker.
					if (!data.HasValue)
						return otherSymbol;

					var binResult = binningHelper.CategorizeValue(data.Value);

					return binResult.Category switch
					{
						BinCategory.BelowMin => useBelowMin ? belowMinSymbol : otherSymbol,
						BinCategory.AboveMax => useAboveMax ? aboveMaxSymbol : otherSymbol,
						BinCategory.Other => otherSymbol,
						BinCategory.NormalBin => binResult.BinIndex >= 0 && binResult.BinIndex < colors.Length
							? colors[binResult.BinIndex]
							: colors[0], // fallback
						_ => otherSymbol
					};
				};
			}

			// Only double and nullable double columns can be binned per pole; any other column
			// type gets the null selector.
			return invalidAssignment;
		}
	}

	/// <summary>
	/// Returns the symbol that GetSymbolicMode gives to a bin, but only if the flags passed here
	/// match the ones GetSymbolicMode worked out from the data. With a custom range, passing true
	/// instead of false shifts each bin by one legend symbol.
	/// </summary>
	public static SymbolDisplaySetting? GetQuantitativeSymbolForBin(
	int binIndex,
	QualitativeQuantitativeAnalysisSettings settings,
	List<SymbolDisplaySetting> legendSymbols,
	bool useBelowMin = true,
	bool useAboveMax = true)
	{
		// Only for quantitative analysis
		if (settings.AnalysisType != eAnalysisType.Quantitative)
			return null;

		var numBins = settings.NumBins;

		// Create symbols using the same logic as GetSymbolicMode
		var (colors, _, _, _) = GetQuantitativeSymbols(settings, legendSymbols, useBelowMin, useAboveMax);

		// Return the symbol for the specified bin index
		if (binIndex >= 0 && binIndex < colors.Length)
			return colors[binIndex];

		return null;
	}

	/// <summary>
	/// Gets the symbols used for quantitative analysis.
	/// Returns below-min, above-max, and other (out-of-range) symbols that match exactly
	/// what is used in GetSymbolicMode.
	/// </summary>
	public static (SymbolDisplaySetting BelowMin, SymbolDisplaySetting AboveMax, SymbolDisplaySetting Other) GetQuantitativeSpecialSymbols(
		QualitativeQuantitativeAnalysisSettings settings,
		List<SymbolDisplaySetting> legendSymbols,
		bool useBelowMin = true,
		bool useAboveMax = true)
	{
		var (_, belowMinSymbol, aboveMaxSymbol, otherSymbol) = GetQuantitativeSymbols(settings, legendSymbols, useBelowMin, useAboveMax);
		return (belowMinSymbol, aboveMaxSymbol, otherSymbol);
	}

	/// <summary>
	/// Walks the legend symbols in order and wraps around: first a below-min slot (only with a
	/// custom range and its flag), then one symbol per bin, then an above-max slot. For example,
	/// with 5 symbols, 3 bins, a custom range and both flags, below gets s0, the bins get s1 to s3
	/// and above gets s4. Without a custom range, the bins get s0 to s2 and both outer slots reuse
	/// s0.
	/// </summary>
	private static (SymbolDisplaySetting[] Colors, SymbolDisplaySetting BelowMinSymbol, SymbolDisplaySetting AboveMaxSymbol, SymbolDisplaySetting OtherSymbol) GetQuantitativeSymbols(
		QualitativeQuantitativeAnalysisSettings settings,
		List<SymbolDisplaySetting> legendSymbols,
		bool useBelowMin = true,
		bool useAboveMax = true)
	{
		var numBins = settings.NumBins;
		var isCustomRange = settings.CustomRange?.ApplyCustomRange ?? false;

		// assign colors to all the bins
		var symbolCounter = 0;
		var colors = legendSymbols;
		symbolCounter = 0;
		SymbolDisplaySetting belowMinColor;
		if (isCustomRange && useBelowMin)
		{
			belowMinColor = colors[symbolCounter % colors.Count];
			symbolCounter++;
		}
		else
		{
			belowMinColor = colors[0];
		}
		var binColors = new SymbolDisplaySetting[numBins];
		for (int i = 0; i < numBins; i++)
		{
			binColors[i] = colors[symbolCounter % colors.Count];
			symbolCounter++;
		}
		SymbolDisplaySetting aboveMaxColor;
		if (isCustomRange && useAboveMax)
		{
			aboveMaxColor = colors[symbolCounter % colors.Count];
			symbolCounter++;
		}
		else
		{
			aboveMaxColor = colors[0];
		}
		// Out-of-range and missing values are drawn with a transparent symbol that has no symbol
		// style.
		var otherColor = GetNextLegendSymbol(Color.Transparent, eSymbolStyle.NoSymbol);

		return (binColors, belowMinColor, aboveMaxColor, otherColor);
	}

	/// <summary>
	/// Returns the binning range and whether any value falls below or above it. Both flags are only
	/// ever set when a custom range is applied.
	/// </summary>
	private static (double min, double max, bool hasBelowMin, bool hasAboveMax) DetermineRangeAndBinUsage(
		QualitativeQuantitativeAnalysisSettings settings,
		IReadOnlyList<double> values,
		int numBins,
		bool logarithmic)
	{
		double min, max;
		bool hasBelowMin = false;
		bool hasAboveMax = false;

		// Step 1: Determine the min/max range
		if (settings.CustomRange?.ApplyCustomRange == true)
		{
			if (logarithmic)
			{
				// Custom range values are stored in log space, convert back
				min = Math.Pow(10, settings.CustomRange.Min);
				max = Math.Pow(10, settings.CustomRange.Max);
			}
			else
			{
				min = settings.CustomRange.Min;
				max = settings.CustomRange.Max;
			}
		}
		else
		{
			if (values.Count == 0)
			{
				// With no values and no custom range, the whole double range is used and the outer
				// slots are not used.
				min = double.MinValue;
				max = double.MaxValue;
				return (min, max, false, false);
			}
			min = values.Min();
			max = values.Max();
		}

		// Step 2: Check if custom range actually excludes any values by examining actual binned data
		if (settings.CustomRange?.ApplyCustomRange == true)
		{
			// Values are categorised with the same helper setup used for display, so the flags
			// agree with how poles are binned later.
			var tempHelper = new QuantitativeBinningHelper(min, max, numBins, logarithmic);

			foreach (double value in values)
			{
				var result = tempHelper.CategorizeValue(value);
				if (result.Category == BinCategory.BelowMin)
					hasBelowMin = true;
				else if (result.Category == BinCategory.AboveMax)
					hasAboveMax = true;

				// Early exit if we found both types
				if (hasBelowMin && hasAboveMax)
					break;
			}
		}

		return (min, max, hasBelowMin, hasAboveMax);
	}

	// qualitative analysis
	static Func<string, SymbolDisplaySetting> GetQualLegend(IEnumerable<string>? categories, List<SymbolDisplaySetting> legendSymbols)
	{
		// collect the distinct possible values
		Dictionary<string, SymbolDisplaySetting> helperMap = [];
		if (categories is null)
		{
			return s => GetNextLegendSymbol(Color.Transparent, eSymbolStyle.NoSymbol);
		}

		int colorCounter = 0;
		foreach (var category in categories)
		{
			if (!helperMap.ContainsKey(category))
			{
				if (legendSymbols.Count > 0)
				{
					helperMap.Add(category, legendSymbols[colorCounter % legendSymbols.Count]);
				}
				colorCounter++;
			}
		}

		return s => helperMap.TryGetValue(s, out var color) ? color : GetNextLegendSymbol(Color.Transparent, eSymbolStyle.NoSymbol);
	}

	/// <summary>
	/// Fill and border share one colour, at a fixed scale of 5.
	/// </summary>
	private static SymbolDisplaySetting GetNextLegendSymbol(Color c, eSymbolStyle symbolStyle)
	{
		return new()
		{
			FillColor = c,
			IsFill = true,
			BorderColor = c,
			SymbolScale = 5,
			SymbolStyle = symbolStyle
		};
	}

	/// <summary>
	/// The default setting's Value is read on each call, so the result follows its current value. A
	/// pole whose SetWithID matches a set by ID takes that set's mean plane colour and the style
	/// and scale of defaultSymbols at the set's index, wrapping around. For example, a match at
	/// index 2 with 2 default symbols uses defaultSymbols[0]. Unmatched sets get a gray marker with
	/// no symbol style.
	/// </summary>
	public static Func<PoleWithExtraData, SymbolDisplaySetting> GetSymbolicBySetMode(
		IReadOnlyList<DipsProject.ViewModels.EntityViewModels.EntityManager.SetInfo> setInfos,
		List<SymbolDisplaySetting> defaultSymbols,
		DynamicValue<SymbolDisplaySetting> defaultPoleVectorSetting)
	{

		return (pole) =>
		{
			if (pole.Set is null)
			{
				return defaultPoleVectorSetting.Value;
			}
			else
			{
				// Find the index of the pole's set id in our setIDs
				if (pole.Set is ViewModels.SetWithID swid)
				{
					for (int i = 0; i < setInfos.Count; i++)
					{
						var setInfo = setInfos[i];
						if (setInfo.TrackedSetItem.Value.ID == swid.ID)
						{
							// Found the set ID, return its color
							var color = setInfo.MeanSetPlaneColorCV.Value;
							var symbol = defaultSymbols[i % defaultSymbols.Count];  // Cycle through symbols if needed
							return new SymbolDisplaySetting
							{
								SymbolStyle = symbol.SymbolStyle,
								BorderColor = color,
								IsFill = true,
								FillColor = color,
								SymbolScale = symbol.SymbolScale
							};
						}
					}
				}
				return new SymbolDisplaySetting
				{
					SymbolStyle = eSymbolStyle.NoSymbol, // Use the default symbol style
					BorderColor = Color.Gray, // Default border color
					IsFill = true,
					FillColor = Color.LightGray, // Default fill color
					SymbolScale = 5
				};
			}
		};
	}

}
public static class SyntheticJointsHelpers
{
	/// <summary>
	/// Joint sets are keyed 1, 2, 3 and so on in the order of JointSets, and random planes go under
	/// Maybe.None. Error is applied through deferred Select, so it is drawn from the shared
	/// generator only when the sequences are enumerated.
	/// </summary>
	public static Dictionary<CSharpFunctionalExtensions.Maybe<int>, IEnumerable<DipDipDirection>> GetSyntheticJoints(SyntheticJointsSettings settings)

	{
		var generator = new SyntheticJoint(new Random(0)); // Use a fixed seed for reproducibility

		var dict = new Dictionary<CSharpFunctionalExtensions.Maybe<int>, IEnumerable<DipDipDirection>>();
		var setID = 1;

		foreach (var jointSet in settings.JointSets)
		{
			//generate joint set
			var meanDip = jointSet.MeanDip;
			var meanDipDirection = jointSet.MeanDipDirection;

			// The Fisher K is either taken directly or derived from the standard deviation in
			// radians, depending on the chosen definition.
			var fisherK = settings.FisherDistributionDefinition == eFisherDistributionDefinition.FisherK
				? jointSet.FisherK
				: SyntheticJoint.GetFisherKFromStandardDeviation(jointSet.StandardDeviation.AngleRadians);

			var set = generator.GenerateJointSet(meanDip.AngleRadians, meanDipDirection.AngleRadians, fisherK, jointSet.JointQuantity);
			var set2 = settings.ApplyError ? set.Select(x => Error(x)) : set;
			dict.Add(setID++, set2);
		}
		if (settings.ApplyRandomJoints)
		{
			// generate random planes
			var randomPlanes = generator.GenerateRandomPlanes(settings.RandomJointQuantity);
			var randomPlanes2 = settings.ApplyError ? randomPlanes.Select(x => Error(x)) : randomPlanes;
			dict.Add(CSharpFunctionalExtensions.Maybe<int>.None, randomPlanes2);
		}

		// An unsupported error type throws only when a sequence that has error applied is
		// enumerated, not when this method runs.
		DipDipDirection Error(DipDipDirection plane)
		{
			return settings.ErrorType switch
			{
				eSyntheticJointError.Normal => generator.ApplyNormalError(plane, settings.DipError.AngleRadians, settings.DipDirectionError.AngleRadians),
				eSyntheticJointError.Uniform => generator.ApplyUniformError(plane, settings.DipError.AngleRadians, settings.DipDirectionError.AngleRadians),
				eSyntheticJointError.RoundOff => generator.ApplyRoundOffError(plane, settings.DipError.AngleRadians, settings.DipDirectionError.AngleRadians),
				_ => throw new NotImplementedException($"Error type {settings.ErrorType} not implemented."),
			};
		}
		return dict;
	}
	/// <summary>
	/// Flattens every generated plane into one discontinuity with quantity 1. The set number goes
	/// into extra column 0 as text, and random planes get an empty string there.
	/// </summary>
	public static OrientationDataSet GetOrientationData(eUnitSystem unitSystem, SyntheticJointsSettings settings)
	{
		var jointSetsDict = GetSyntheticJoints(settings);

		List<DiscontinuityData> discontinuityList = [];
		foreach (var item in jointSetsDict)
		{
			var set = item.Key;
			// make orientation data
			var discData = item.Value.Select(plane => new DiscontinuityData
			{
				Orientation1 = DipsAPI.CoreTypes.AngleData.FromRadians(plane.Dip),
				Orientation2 = DipsAPI.CoreTypes.AngleData.FromRadians(plane.DipDirection),
				Quantity = 1,
				ExtraData = new CustomRowRawData
				{
					RawData = new() { { 0, set.HasValue ? set.Value.ToString() : string.Empty } }
				}
			});
			// AddRange enumerates the deferred sequences, so any error is drawn at this point.
			discontinuityList.AddRange(discData);
		}


		// All distance units use metres for the metric system and feet otherwise.
		var unit = unitSystem == eUnitSystem.Metric ? new DataFormatter("m") : new DataFormatter("ft");
		var data = new OrientationDataSet()
		{
			Name = "Synthetic Joints",
			OrientationDataType = eOrientationDataType.SpotMapping,
			DiscontinuityOrientationConvention = eOrientationConvention.DipDipDirectionOrientation,
			Declination = DipsAPI.CoreTypes.AngleData.FromRadians(0),
			GlobalPosition = new DipsAPI.CoreTypes.LatLong(0, 0, 0),
			LocalPosition = new DipsAPI.CoreTypes.Vector3(0, 0, 0),
			DiscontinuityExtraColumns = new CustomColumnCollection()
			{
				CustomColumns = new List<FullDataFormat>
				{
					new FullDataFormat
					{
						// This single custom column is the one that RawData key 0 fills for each
						// discontinuity.
						Descriptor = new DataDescriptor(new DataIdentifier("Synthetic Set"), eDataType.Text),
						Format = new DataFormatter(UnitDefinition.Text.Unit)
					}
				}
			},
			DiscontinuityList = discontinuityList,
			TraverseElevationUnit = unit,
			TraverseDepthUnit = unit,
			TraverseXYZUnit = unit,
			SurveyDistanceUnit = unit,
			DiscontinuityDistanceUnit = unit,
			DiscontinuityXYZUnit = unit,
			DiscontinuityPersistenceUnit = unit,
		};

		return data;
	}
}

/*
 * Runs OrientationDataSetValidator and DiscontinuityValidator, each through its shared Instance,
 * on minimal inputs and compares IsValid with the expected flag. It also checks the CSV import's
 * list of data types and the example column headers each type offers. Each case varies only the
 * fields that its rule depends on.
 */
using System.Linq;
using DipsAPI;
using DipsAPI.CoreTypes;
using DipsProject.ImportCSV;
using DipsProject.Validators;
using Xunit;

namespace Dips.Tests;

public class DipsProjectValidatorTests
{
    /// <summary>
    /// Only the type, the convention and the survey distances vary between cases. Name and
    /// positions are fixed, and every survey row gets a default TrendPlunge, so the survey rule can
    /// react only to the distances.
    /// </summary>
    private static OrientationDataSet DataSet(eOrientationDataType type, eOrientationConvention convention, double[] surveyDistances) => new()
    {
        Name = "T1",
        OrientationDataType = type,
        DiscontinuityOrientationConvention = convention,
        GlobalPosition = new LatLong(),
        LocalPosition = new Vector3(),
        SurveyList = surveyDistances.Select(d => new SurveyData { Distance = d, Orientation = new TrendPlunge() }).ToList(),
    };

    // The imports' own sets pass (ShapeMetriX spot mapping, RSLog televiewer); oriented core rows
    // are alpha / beta; curved boreholes need strictly ascending survey distances, straight ones none.
    [Theory]
    [InlineData(eOrientationDataType.SpotMapping, eOrientationConvention.DipDipDirectionOrientation, new double[0], true)]
    [InlineData(eOrientationDataType.LinearBoreholeTeleviewer, eOrientationConvention.StrikeRightDipOrientation, new double[0], true)]
    [InlineData(eOrientationDataType.LinearBoreholeOrientedCore, eOrientationConvention.AlphaBetaOrientation, new double[0], true)]
    [InlineData(eOrientationDataType.LinearBoreholeOrientedCore, eOrientationConvention.DipDipDirectionOrientation, new double[0], false)]
    [InlineData(eOrientationDataType.CurvedBoreholeOrientedCore, eOrientationConvention.AlphaBetaOrientation, new[] { 0.0, 5.0, 7.0 }, true)]
    [InlineData(eOrientationDataType.CurvedBoreholeOrientedCore, eOrientationConvention.TrendPlungeOrientation, new[] { 0.0, 5.0, 7.0 }, false)]
    [InlineData(eOrientationDataType.CurvedBoreholeTeleviewer, eOrientationConvention.StrikeRightDipOrientation, new double[0], false)]
    [InlineData(eOrientationDataType.CurvedBoreholeTeleviewer, eOrientationConvention.StrikeRightDipOrientation, new[] { 0.0, 5.0, 5.0 }, false)]
    public void OrientationDataSet_rules_follow_the_data_type(eOrientationDataType type, eOrientationConvention convention, double[] survey, bool valid)
    {
        // Worked cases: a curved televiewer hole with survey distances 0, 5, 5 fails, because 5 to
        // 5 is not strictly ascending. The same type with an empty survey list fails too. A linear
        // oriented core fails with dip/dip direction, because those rows must be alpha/beta.
        Assert.Equal(valid, OrientationDataSetValidator.Instance.Validate(DataSet(type, convention, survey)).IsValid);
    }

    [Theory]
    [InlineData(null, null, true)]
    [InlineData(3.0, 0.0, true)]
    [InlineData(-1.0, null, false)]
    [InlineData(null, -0.5, false)]
    public void Discontinuity_distance_and_persistence_are_checked_where_recorded(double? distance, double? persistence, bool valid)
    {
        // Quantity is 1 in every case, so only Distance and Persistence decide the result. Null
        // means the value was not recorded and passes, a persistence of 0 passes, and any negative
        // value fails.
        var row = new DiscontinuityData { Quantity = 1, Distance = distance, Persistence = persistence };
        Assert.Equal(valid, DiscontinuityValidator.Instance.Validate(row).IsValid);
    }

    [Fact]
    public void Csv_import_offers_each_data_type_with_its_example_columns()
    {
        // The first example row of each type is cast to a dictionary, so its keys are the column
        // headers in order. They are joined with commas so that a whole header line can be
        // compared as one string.
        var headers = ImportCSVTraverseType.List().ToDictionary(t => t.Name,
            t => string.Join(",", ((System.Collections.Generic.IDictionary<string, object>)t.GetDiscontinuityExampleData(null, 1)[0]).Keys));
        // There are exactly eight data types; adding one to the list changes this count.
        Assert.Equal(8, headers.Count);
        Assert.Equal("Traverse,Dip,Dip Direction,Quantity,X (East),Y (North),Z (Elev.),Persistence", headers["Spot Mapping"]);
        Assert.Equal("Traverse,Alpha,Beta,Quantity,Distance,Persistence", headers["Curved Borehole (Oriented Core)"]);
    }
}

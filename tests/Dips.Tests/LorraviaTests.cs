/*
 * Tests for the LORRAVIA library, each building its own objects with no shared state: expression
 * parsing and evaluation, JSON serialization of private fields, stage-keyed values that fall back
 * to earlier stages, a theme's XML round trip, choosing a distribution to fit samples, and
 * ray–triangle intersection. The theme test writes a temporary file and deletes it in a finally
 * block.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LORRAVIA;
using LORRAVIA.Serialization;
using LORRAVIA.StageFactors;
using StageDictionaryTree;
using Xunit;

namespace Dips.Tests;

public class LorraviaTests
{
    [Fact]
    public void MathExpression_finds_variables_and_evaluates_with_their_values()
    {
        var expr = new MathExpression();

        // The assignment makes k user-defined with value 2, while a and b are added automatically
        // as unset variables; sin and pi are not reported as variables.
        Assert.True(expr.setExpression("k = 2, k * a + b + sin (pi / 2)", out string error), error);

        Assert.Equal(new[] { "a", "b", "k" }, expr.getVarNames().OrderBy(n => n));
        Assert.True(expr.getIsUserDefinedVar("k"));
        Assert.False(expr.getIsUserDefinedVar("a"));
        // Before a value is set, an auto-added variable holds a marker value that
        // getIsAutoAddedVarValue recognises.
        Assert.True(MathExpression.getIsAutoAddedVarValue(expr.getVarValue("a")));
        expr.setVarValue("a", 3);
        expr.setVarValue("b", 1);
        // With a = 3 and b = 1 the result is 2·3 + 1 + sin(π/2) = 6 + 1 + 1 = 8, checked to 12
        // decimal places.
        Assert.Equal(8, expr.eval(), 12);
        Assert.Equal(2, expr.getVarValue("k"));
    }

    [Theory]
    [InlineData("x_1 + 2", "Unexpected token \"x_1\"")]
    [InlineData("spin * x_1", "Unexpected token \"x_1\"")]
    [InlineData("2 $ 3", "Unexpected token \"$\"")]
    [InlineData("(a + 1", "Missing parenthesis")]
    public void MathExpression_reports_what_it_cannot_take_as_a_variable(string expression, string message)
    {
        var expr = new MathExpression();

        // The error text starts with the message expected for each input, such as the unclosed
        // parenthesis in "(a + 1".
        Assert.False(expr.setExpression(expression, out string error));

        Assert.StartsWith(message, error);
        // After a failed parse, eval returns double.MaxValue.
        Assert.Equal(double.MaxValue, expr.eval());
    }

    public class Sample
    {
        /// <summary>
        /// This field has no setter and is set only by the constructor, so a deserialized copy can
        /// hold 42 only if the serializer writes private fields.
        /// </summary>
        private int _secret;
        public Sample() { }
        public Sample(int secret) { _secret = secret; }
        public string Name { get; set; }
        public double[] Values;
        public int Secret => _secret;
    }

    [Fact]
    public void Serializer_round_trips_an_object_with_private_state_only_when_allowed()
    {
        var original = new Sample(42) { Name = "joint set", Values = [1.5, -2] };

        Sample RoundTrip(SerializerOptions.Json opts)
        {
            var stream = new MemoryStream();
            Serializer.SerializeJson(stream, original, opts);
            stream.Position = 0;
            return Serializer.DeserializeJson<Sample>(stream, opts);
        }

        var withPrivate = RoundTrip(new SerializerOptions.Json { AllowPrivate = true });
        Assert.Equal((original.Name, 42), (withPrivate.Name, withPrivate.Secret));
        Assert.Equal(original.Values, withPrivate.Values);
        // With the default options the private field is not written, so the copy keeps the default
        // of 0.
        Assert.Equal(0, RoundTrip(SerializerOptions.Json.Default).Secret);

        var nameless = new MemoryStream();
        // The parameterless constructor leaves Name null, so ExcludeNull leaves the key out of the
        // JSON.
        Serializer.SerializeJson(nameless, new Sample(), new SerializerOptions.Json { ExcludeNull = true });
        Assert.DoesNotContain("Name", System.Text.Encoding.UTF8.GetString(nameless.ToArray()));
    }

    /// <summary>
    /// The list is its own project, so the stage order that the dictionary uses is the order of
    /// this list.
    /// </summary>
    private class StageList : List<Stage>, IReadOnlyListExtended<Stage>, IStagedProject
    {
        public IReadOnlyListExtended<Stage> Stages => this;
    }

    [Fact]
    public void Staged_values_fall_back_to_the_nearest_earlier_set_stage()
    {
        var project = new StageList();
        project.AddRange(Enumerable.Range(0, 6).Select(_ => new Stage()));
        var values = new ReferencedStageDictionary<string>(project, "default");
        // Added out of order: the stage order comes from the project.
        values.Add(project[4], "e");
        values.Add(project[1], "b");
        values.Add(project[2], "b");

        // Stage 0 has no value and falls back to the default; stage 3 takes b from stage 2, and
        // stage 5 takes e from stage 4.
        Assert.Equal(["default", "b", "b", "b", "e", "e"], project.Select(s => values[s]));
        Assert.Equal("default", values[Stage.BEFORE_FIRST]);
        Assert.Equal("e", values[Stage.AFTER_LAST]);

        values.Archive();
        // Once archived, only stages 1 and 4 are kept, since stage 2 repeats the value before it;
        // stage 3 still reads b.
        Assert.Equal([project[1], project[4]], values.OrderedStageValues().Select(kv => kv.Key));
        Assert.Equal("b", values[project[3]]);

        // Removing everything after stage 1 drops e, so every later stage falls back to b.
        values.RemoveAfter(project[1]);
        Assert.Equal(["default", "b", "b", "b", "b", "b"], project.Select(s => values[s]));
    }

    [Fact]
    public void Theme_saved_to_xml_loads_back()
    {
        var theme = new ThemeModel { Name = "Dark", IsEditable = false };
        string path = Path.Combine(Path.GetTempPath(), $"theme-{Guid.NewGuid()}.xml");
        try
        {
            var root = new XObjectElement("Theme", typeof(ThemeModel));
            theme.toXML(root, new XDocumentWithMetadata());
            Assert.True(new XDocumentWithMetadata().Save(path, root, out _));

            var loaded = new ThemeModel();
            loaded.fromXML(new XDocumentWithMetadata().Load(path, out _));

            // The GUID is compared as well, so it must be written to and read back from the XML.
            Assert.Equal((theme.Name, theme.IsEditable, theme.GUID), (loaded.Name, loaded.IsEditable, loaded.GUID));
        }
        finally
        {
            File.Delete(path);
        }
    }

    [Fact]
    public void Fitting_picks_the_selected_distribution_that_matches_the_samples()
    {
        var samples = new StatsSamples("spacing");
        // There are 200 samples, 0, 0.5, …, 99.5, so the mean is 99.5 / 2 = 49.75.
        samples.add_data_range(Enumerable.Range(0, 200).Select(i => i * 0.5));
        var fit = new StatsDistribution { dist = StatsDistributionType.Normal };

        var stats = samples.GetValidStatistics(fit, new Dictionary<StatsDistributionType, bool>
        {
            [StatsDistributionType.Normal] = true,
            [StatsDistributionType.Uniform] = true,
            [StatsDistributionType.Exponential] = true,
        });

        // GetValidStatistics writes its choice into the distribution passed in, replacing the
        // Normal it was given with Uniform.
        Assert.Equal(StatsDistributionType.Uniform, fit.dist);
        Assert.Equal((49.75, 0.0, 99.5), (fit.mean, fit.min, fit.max));
        Assert.Equal(49.75, stats.get_mean(), 12);
        Assert.True(fit.isInUse);

        // Without a distribution to fit, the plain statistics give the same mean, minimum and
        // maximum.
        var unfitted = samples.GetValidStatistics(null);
        Assert.Equal((49.75, 0.0, 99.5), (unfitted.get_mean(), unfitted.get_min(), unfitted.get_max()));
    }

    [Theory]
    [InlineData(0.2, 0.2, 1, 0, 0, -1, LORRAVIAIntersection.RayTriangleIntersectionType.NonCollinear, 0.2, 0.2, 0)]
    [InlineData(0.2, 0.2, 0, 1, 0, 0, LORRAVIAIntersection.RayTriangleIntersectionType.RayOriginOnTriangle, 0.2, 0.2, 0)]
    [InlineData(-1, 0.5, 0, 1, 0, 0, LORRAVIAIntersection.RayTriangleIntersectionType.RayOnTrianglePlaneAndCollinear, 0, 0.5, 0)]
    [InlineData(0.2, 0.2, 1, 0, 0, 1, LORRAVIAIntersection.RayTriangleIntersectionType.None, double.NaN, double.NaN, double.NaN)]
    public void Ray_meets_triangle(double ox, double oy, double oz, double dx, double dy, double dz,
        LORRAVIAIntersection.RayTriangleIntersectionType expected, double px, double py, double pz)
    {
        // The triangle is (0,0,0), (1,0,0), (0,1,0) in the plane z = 0. Each row is one case: a
        // ray from z = 1 pointing down hits (0.2, 0.2, 0); a ray starting on the triangle; a ray
        // in the plane from x = −1 reaching the edge at (0, 0.5, 0); and a ray pointing away that
        // has no hit.
        var type = LORRAVIAIntersection.ray_triangle_and_collinear_intersection_type(
            new Vector3(ox, oy, oz), new Vector3(dx, dy, dz),
            new Vector3(0, 0, 0), new Vector3(1, 0, 0), new Vector3(0, 1, 0), out var hit);

        Assert.Equal(expected, type);
        Assert.Equal(px, hit.x, 9);
        Assert.Equal(py, hit.y, 9);
        Assert.Equal(pz, hit.z, 9);
    }
}

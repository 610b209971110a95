using DipsAPI;
using DipsProject.ViewModels;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Runtime.InteropServices;

namespace DipsProject.ImportCSV
{
    /// <summary>
    /// Generates random text values for example data
    /// </summary>
    public class RandomTextGenerator
    {
        /// <summary>
        /// A generator that counts up from initialVal every time GenerateNext is called
        /// </summary>
        public class CountUpIntGenerator : IGenerateAString
        {
            /// <summary>
            /// Starts at 1 by default, so preview rows are numbered 1, 2, 3, ...
            /// </summary>
            private int initialVal = 1;

            public CountUpIntGenerator()
            {
            }

            public CountUpIntGenerator(int init)
            {
                this.initialVal = init;
            }

            public string GenerateNext()
            {
                // Post-increment: the current value is returned, then the counter moves on, so new
                // CountUpIntGenerator(5) yields "5", "6", "7".
                return initialVal++.ToString();
            }
        }

        /// <summary>
        /// A generator which generates a double, where the max value is given by maxVal
        /// </summary>
        public class RandomDoubleGenerator : IGenerateAString
        {

            /// <summary>
            /// Applies only to the rounding in GenerateNext; set it before generating to change the
            /// precision.
            /// </summary>
            public int numDecimals { get; set; } = 2;

            private Random random;
            private double maxVal;

            public RandomDoubleGenerator(Random r, double maxVal)
            {
                this.random = r;
                this.maxVal = maxVal;
            }

            public string GenerateNext()
            {
                //only go up to maxVal then round to numDecimals decimals
                double val = Math.Round(this.maxVal * random.NextDouble(), this.numDecimals);
                // Formatted with the current culture, so the decimal mark may be a comma, which
                // clashes with a ", " separator.
                return val.ToString();
            }
        }

        /// <summary>
        /// A generator which generates an integer, where the max value is given by maxVal
        /// </summary>
        public class RandomIntGenerator : IGenerateAString
        {

            private Random random;
            //This is not a high-priority RNG app. Save effort by not casting to a double
            private int maxVal;


            /// <summary>
            /// Each instance seeds its own Random; pass a shared one through the other constructor
            /// to keep a sequence reproducible.
            /// </summary>
            public RandomIntGenerator(int maxVal)
            {
                this.random = new Random();
                this.maxVal = maxVal;
            }

            public RandomIntGenerator(int maxVal, Random r)
            {
                this.random = r;
                this.maxVal = maxVal;
            }

            public string GenerateNext()
            {
                // Next(n) returns 0 to n-1, and a negative maxVal is clamped to 0, so Next(0)
                // always gives "0" and never throws.
                return random.Next(Math.Max(0, maxVal)).ToString();
            }

        }

        /// <summary>
        /// A generator which generates a fake a row of fake values given by IGenerateAString
        /// </summary>
        public interface IGenerateAString
        {
            /// <summary>
            /// Return the next sequential string; e.g. if every value in a CSV file corresponds to a sequential counter,
            /// subsequent calls to GenerateNext() will produce "1, 2, 3, 4, ..."
            /// </summary>
            /// <returns></returns>
            public string GenerateNext();
        }

        /// <summary>
        /// The maximum value that RandomTextGenerator will produce
        /// </summary>
        public const double MAX_VAL = 1000;

        /// <summary>
        /// The maximum value that RandomTextGenerator will produce for angles
        /// </summary>
        public const double ANGLE_MAX_VAL = 360;
        /// <summary>
        /// The maximum number of survey files. Just for arbitrary maximum number of CSV files that
        /// example data will constructed for
        /// </summary>
        public const int MAX_SURVEY_FILE = 50;

        /// <summary>
        /// NUM_ROWS and SEPERATOR are public defaults; the generators below default to 5 rows
        /// rather than NUM_ROWS.
        /// </summary>
        public const int NUM_ROWS = 10;

        public const string SEPERATOR = ", ";

        public static IList<Tuple<IGenerateAString, string>> GetDoubleGenerators(double maxVal, string separator, string header)
        {
            // The header string is split on the same separator later used to join names, so
            // "Trend, Plunge" with ", " gives two columns.
            string[] headers = header.Split(separator);
            int size = headers.Length;
            List<Tuple<IGenerateAString, string>> lst = new List<Tuple<IGenerateAString, string>>(size);
            for (int i = 0; i < size; ++i)
            {
                // One generator per column, each with its own Random, so the columns vary
                // independently.
                lst.Add(Tuple.Create<IGenerateAString, string>(new RandomDoubleGenerator(new Random(), maxVal), headers[i]));
            }
            return lst;
        }

        /// <summary>
        /// Each row is an ExpandoObject keyed by header text, and column order follows
        /// generatorHeaders. Repeated headers overwrite, leaving one column holding the last value.
        /// numRows of 0 returns an empty list.
        /// </summary>
        public static IList<ExpandoObject> constructExampleRow(IList<Tuple<IGenerateAString, string>> generatorHeaders, int numRows)
        {
            IList<ExpandoObject> eList = new List<ExpandoObject>(numRows);
            for (int i = 0; i < numRows; ++i)
            {
                ExpandoObject o = new ExpandoObject();
                // ExpandoObject implements IDictionary<string, object>, which lets keys with
                // spaces or brackets such as "X (East)" become members.
                IDictionary<string, object> dictionary = o;
                foreach (Tuple<IGenerateAString, string> tup in generatorHeaders)
                {
                    dictionary[tup.Item2] = tup.Item1.GenerateNext();
                }
                eList.Add((ExpandoObject)dictionary);
            }
            return eList;
        }
    }

    public static class ExampleDataGenerator
    {
        /// <summary>
        /// Generates data for the example import text box for importing discontinuity data
        /// </summary>
        /// <param name="type">Currently data type that is being imported</param>
        /// <param name="convention">Current convention that is being imported; if null, use the file
        /// types default importing convention</param>
        /// <param name="numRows">Number of rows of data to generate</param>
        /// <returns></returns>
        public static IList<ExpandoObject> GenerateDiscontinuityExampleData(OrientationDataTypeVM type, OrientationConventionVM? convention = null, int numRows = 5)
        {
            // Column order is fixed: counter, the two orientation angles, then any optional
            // columns in the order tested below.
            List<Tuple<RandomTextGenerator.IGenerateAString, string>> generators = new List<Tuple<RandomTextGenerator.IGenerateAString, string>>()
            { Tuple.Create<RandomTextGenerator.IGenerateAString, string>(new RandomTextGenerator.CountUpIntGenerator(), "Traverse") };

            //There is always an orientation in discontinuity data types
            OrientationConventionVM curr_convention = convention ?? EnumViewModel<eOrientationConvention, OrientationConventionVM>.FromEnumValue(type.DefaultDiscontinuityConvention.GetValueOrDefault());
            generators.AddRange(RandomTextGenerator.GetDoubleGenerators(RandomTextGenerator.ANGLE_MAX_VAL, RandomTextGenerator.SEPERATOR,
                curr_convention.Orient1Name + RandomTextGenerator.SEPERATOR + curr_convention.Orient2Name));

            if (type.hasDiscontinuityQuantity)
            {
                generators.Add(Tuple.Create<RandomTextGenerator.IGenerateAString, string>(
                    new RandomTextGenerator.RandomDoubleGenerator(new Random(), 10), "Quantity"));
            }
            if (type.hasDiscontinuityDistance)
            {
                generators.Add(Tuple.Create<RandomTextGenerator.IGenerateAString, string>(
                    new RandomTextGenerator.RandomDoubleGenerator(new Random(), RandomTextGenerator.MAX_VAL), "Distance"));
            }
            if (type.hasDiscontinuityXYZCoordinates)
            {
                generators.Add(Tuple.Create<RandomTextGenerator.IGenerateAString, string>(
                    new RandomTextGenerator.RandomDoubleGenerator(new Random(), RandomTextGenerator.MAX_VAL), "X (East)"));
                generators.Add(Tuple.Create<RandomTextGenerator.IGenerateAString, string>(
                    new RandomTextGenerator.RandomDoubleGenerator(new Random(), RandomTextGenerator.MAX_VAL), "Y (North)"));
                generators.Add(Tuple.Create<RandomTextGenerator.IGenerateAString, string>(
                    new RandomTextGenerator.RandomDoubleGenerator(new Random(), RandomTextGenerator.MAX_VAL), "Z (Elev.)"));
            }
            if (type.hasDiscontinuityPersistence)
            {
                generators.Add(Tuple.Create<RandomTextGenerator.IGenerateAString, string>(
                    new RandomTextGenerator.RandomDoubleGenerator(new Random(), 100), "Persistence"));
            }
            return RandomTextGenerator.constructExampleRow(generators, numRows);
        }

        /// <summary>
        /// Generates data for the example import text box for importing traverse data
        /// </summary>
        /// <param name="type">Currently data type that is being imported</param>
        /// <param name="convention">Current convention that is being imported; if
        /// null, use the file types default importing convention</param>
        /// <param name="numRows">Number of rows of data to generate</param>
        /// <returns></returns>
        public static IList<ExpandoObject> GenerateTraverseExampleData(OrientationDataTypeVM type, OrientationConventionVM? convention = null, int numRows = 5)
        {

            List<Tuple<RandomTextGenerator.IGenerateAString, string>> generators = new List<Tuple<RandomTextGenerator.IGenerateAString, string>>()
            { Tuple.Create<RandomTextGenerator.IGenerateAString, string>(new RandomTextGenerator.CountUpIntGenerator(), "Name") };

            //Not every type has an orientation; this really should be abstracted out into a function abstracted
            //for each convention

            if(type.hasOrientation) {
                OrientationConventionVM? currConvention = convention;
                if (currConvention is null)
                {
                    if (type.DefaultTraverseConvention.HasValue){
                        currConvention = EnumViewModel<eOrientationConvention, OrientationConventionVM>.FromEnumValue(type.DefaultTraverseConvention.Value);
                    }
                }
                if (currConvention is not null)
                {
                    generators.AddRange(RandomTextGenerator.GetDoubleGenerators(RandomTextGenerator.ANGLE_MAX_VAL, RandomTextGenerator.SEPERATOR,
                currConvention.Orient1Name + RandomTextGenerator.SEPERATOR + currConvention.Orient2Name));
                }
                
            }


            // Latitude runs 0-90 and longitude 0-180; only positive values are produced.
            generators.Add(Tuple.Create<RandomTextGenerator.IGenerateAString, string>(
                new RandomTextGenerator.RandomDoubleGenerator(new Random(), 90), "Latitude"));


            generators.Add(Tuple.Create<RandomTextGenerator.IGenerateAString, string>(
                new RandomTextGenerator.RandomDoubleGenerator(new Random(), 180), "Longitude"));

            generators.Add(Tuple.Create<RandomTextGenerator.IGenerateAString, string>(
                new RandomTextGenerator.RandomDoubleGenerator(new Random(), RandomTextGenerator.MAX_VAL), "Elevation"));


            generators.Add(Tuple.Create<RandomTextGenerator.IGenerateAString, string>(
                new RandomTextGenerator.RandomDoubleGenerator(new Random(), RandomTextGenerator.MAX_VAL), "X (East)"));
            generators.Add(Tuple.Create<RandomTextGenerator.IGenerateAString, string>(
                new RandomTextGenerator.RandomDoubleGenerator(new Random(), RandomTextGenerator.MAX_VAL), "Y (North)"));
            generators.Add(Tuple.Create<RandomTextGenerator.IGenerateAString, string>(
                new RandomTextGenerator.RandomDoubleGenerator(new Random(), RandomTextGenerator.MAX_VAL), "Z (Elev.)"));


            if(type.hasDepth)
            {
                generators.Add(Tuple.Create<RandomTextGenerator.IGenerateAString, string>(
                new RandomTextGenerator.RandomDoubleGenerator(new Random(), RandomTextGenerator.MAX_VAL), "Total Depth"));
            }
            return RandomTextGenerator.constructExampleRow(generators, numRows);
        }


        /// <summary>
        /// Generates data for the example import text box for importing survey data
        /// </summary>
        /// <param name="numRows">Number of rows of data to generate</param>
        /// <returns></returns>
        public static IList<ExpandoObject> GenerateSurveyExampleData(int numRows = 5)
        {
            Tuple<RandomTextGenerator.IGenerateAString, string> name = Tuple.Create<RandomTextGenerator.IGenerateAString, string>(
           new RandomTextGenerator.CountUpIntGenerator(), "Name");


            IList<Tuple<RandomTextGenerator.IGenerateAString, string>> dists = RandomTextGenerator.GetDoubleGenerators(RandomTextGenerator.MAX_VAL, RandomTextGenerator.SEPERATOR, "Distance");


            IList<Tuple<RandomTextGenerator.IGenerateAString, string>> angles = RandomTextGenerator.GetDoubleGenerators(RandomTextGenerator.ANGLE_MAX_VAL, RandomTextGenerator.SEPERATOR,
                "Trend, Plunge");

            // One name column plus the distance and angle columns: 1 + 1 + 2 = 4.
            int cnt = 1 + (dists.Count + angles.Count);
            List<Tuple<RandomTextGenerator.IGenerateAString, string>> lst = new List<Tuple<RandomTextGenerator.IGenerateAString, string>>(cnt);
            // SetCount sizes the list to cnt null entries so the span can be filled by index; cnt
            // has to match the number of writes below, or indexing runs past the end or leaves
            // nulls for constructExampleRow to dereference.
            CollectionsMarshal.SetCount(lst, cnt);
            int i = 0;
            {
                // The span is only valid while the list is not resized, so it is kept in this
                // block and nothing is added to lst while it is in use.
                Span<Tuple<RandomTextGenerator.IGenerateAString, string>> s = CollectionsMarshal.AsSpan(lst);
                s[i++] = name;
                foreach (Tuple<RandomTextGenerator.IGenerateAString, string> d in dists)
                {
                    s[i++] = d;
                }
                foreach (Tuple<RandomTextGenerator.IGenerateAString, string> ang in angles)
                {
                    s[i++] = ang;
                }
            }

            return RandomTextGenerator.constructExampleRow(lst, numRows);
        }


    }
}

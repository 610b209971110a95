/*
 * Keeps a named list of raw double samples and turns them into statistics. GetValidStatistics
 * copies the samples that pass is_valid_data into a new Statistics object and, when a distribution
 * is given, fits it to them. Subclasses can override is_valid_data to filter samples and
 * get_chart_footer_text to change the footer. The static helpers build that footer from the
 * computed statistics and this object's input settings.
 */
using System.Collections.Generic;
using System.Linq;

namespace LORRAVIA
{
    public class StatsSamples : StatsDistribution
    {
        protected List<double> m_data = null;
        protected string m_name = null;
        protected string m_name_raw = null;
        protected string m_prop_guid = null;

        /// <summary>
        /// Starts with an empty sample list and stores the given name as the raw name.
        /// </summary>
        public StatsSamples(string name)
        {
            isInUse = true;

            m_name_raw = name;

            m_data = new List<double>();
        }

        public string get_name()
        {
            return m_name;
        }

        public string get_name_raw()
        {
            return m_name_raw;
        }

        public string get_prop_guid()
        {
            return m_prop_guid;
        }

        public int get_num_samples()
        {
            return m_data.Count;
        }

        /// <summary>
        /// An index outside 0..Count-1 throws ArgumentOutOfRangeException.
        /// </summary>
        public double get_data(int index)
        {
            return m_data.ElementAt(index);
        }

        public void add_data(double data)
        {
            m_data.Add(data);
        }

        public void add_data_range(IEnumerable<double> data)
        {
            m_data.AddRange(data);
        }

        /// <summary>
        /// Only reserves capacity and leaves Count unchanged; a value below the current Count
        /// throws ArgumentOutOfRangeException.
        /// </summary>
        public void set_data_count(int count)
        {
            m_data.Capacity = count;
        }

        /// <summary>
        /// Appends to data_out without clearing it. Its Capacity is set to this list's Count first,
        /// which throws if data_out already holds more items, so callers pass a fresh list, as
        /// GetValidStatistics does.
        /// </summary>
        public void get_valid_data(ref List<double> data_out)
        {
            data_out.Capacity = m_data.Count;
            for (int i = 0; i < m_data.Count; i++)
            {
                if (is_valid_data(i))
                {
                    data_out.Add(m_data[i]);
                }
            }
        }

        /// <summary>
        /// Returns the internal list itself, including samples that is_valid_data rejects; changes
        /// made through it alter this object's data.
        /// </summary>
        public List<double> get_all_data()
        {
            return m_data;
        }

        /// <summary>
        /// Overrides decide which indices get_valid_data, and so GetValidStatistics, keep.
        /// </summary>
        public virtual bool is_valid_data(int index)
        {
            // All doubles are valid.
            return true;
        }

        #region Intended for use by utility function (using only public members)

        public static string get_sampled_string(Statistics stats, string displayFormat)
        {
            // For sampled bounds, we always output the standard deviation
            return string.Format("SAMPLED: mean={0} stdv={1} min={2} max={3}",
                                 Statistics.get_formatted_string(stats.get_mean(), displayFormat),
                                 Statistics.get_formatted_string(stats.get_std_dev(), displayFormat),
                                 Statistics.get_formatted_string(stats.get_min(), displayFormat),
                                 Statistics.get_formatted_string(stats.get_max(), displayFormat));
        }


        /// <summary>
        /// The standard deviation appears only when has_std_dev holds for the input distribution;
        /// the leading newline puts this line below the sampled line.
        /// </summary>
        public static string get_input_string(StatsSamples samples, string displayFormat)
        {
            if (Statistics.has_std_dev(samples.dist))
            {
                return string.Format("\nINPUT: {0} mean={1} stdv={2} min={3} max={4}",
                                      EnumViewConverter.GetEnumDescription(samples.dist),
                                      Statistics.get_formatted_string(samples.mean, displayFormat),
                                      Statistics.get_formatted_string(samples.stdv, displayFormat),
                                      Statistics.get_formatted_string(samples.min, displayFormat),
                                      Statistics.get_formatted_string(samples.max, displayFormat));
            }
            return string.Format("\nINPUT: {0} mean={1} min={2} max={3}",
                                  EnumViewConverter.GetEnumDescription(samples.dist),
                                  Statistics.get_formatted_string(samples.mean, displayFormat),
                                  Statistics.get_formatted_string(samples.min, displayFormat),
                                  Statistics.get_formatted_string(samples.max, displayFormat));
        }


        /// <summary>
        /// Builds the footer in a fixed order: the sampled statistics, then the highlight marker,
        /// then the input line when is_input is set.
        /// </summary>
        public virtual string get_chart_footer_text(Statistics stats, bool is_highlight_only, bool is_input, string displayFormat, Dictionary<StatsDistributionType, bool> selectedDistributions = null)
        {
            string ret = StatsSamples.get_sampled_string(stats, displayFormat);
            if (is_highlight_only)
                ret += " (Highlighted Data Only)";
            if (is_input)
                ret += StatsSamples.get_input_string(this, displayFormat);
            return ret;
        }

        /* Gets the statistics of the values in this container (optionally filtered)
         * Returns the statistics unfitted when no distribution to fit is given
         * Fits the given distribution to the available statistics
         */
        public Statistics GetValidStatistics(StatsDistribution fit_dist, Dictionary<StatsDistributionType, bool> selectedDistributions = null)
        {
            // Without a distribution, the statistics come back with the data added but nothing fitted.
            Statistics retValue = new Statistics(true, true, 10116);

            List<double> dataOut = new List<double>();
            get_valid_data(ref dataOut);
            retValue.add_data(dataOut);
            if (fit_dist is null)
                return retValue;

            // Reset runs before fitting, and fit_dist is passed by ref, so the fit may replace the
            // reference. isInUse is then set on whichever instance fit_dist holds afterwards.
            fit_dist.Reset();
            retValue.fit_distribution_to_data(ref fit_dist, selectedDistributions);
            fit_dist.isInUse = true;

            return retValue;
        }

        #endregion
    }
}

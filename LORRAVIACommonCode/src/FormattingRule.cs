namespace LORRAVIA.CommonCode
{
    /// <summary>
    /// Controls formatting on borders, background, and text
    /// </summary>
    public class FormattingRule
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="FormattingRule"/> class.
        /// </summary>
        /// <param name="filterString">The filter string.</param>
        /// <param name="type">The type of formatting rule.</param>
        public FormattingRule(string filterString, FormattingType type)
        {
            // FilterString can be replaced after construction, but Type is fixed once the rule is
            // created.
            FilterString = filterString;
            Type = type;
        }

        /// <summary>
        /// Gets or sets the filter string associated with the formatting rule
        /// </summary>
        public virtual string FilterString { get; set; }

        /// <summary>
        /// Gets the formatting type
        /// </summary>
        public virtual FormattingType Type { get; }
    }
}

namespace LORRAVIA.CommonCode
{
    /// <summary>
    /// Which part of an item a formatting setting applies to.
    /// </summary>
    public enum FormattingType
    {
        Background,
        Font,
        /// <summary>
        /// Marks matching rows, as a background colour does.
        /// </summary>
        Highlight = Background,
    }
}

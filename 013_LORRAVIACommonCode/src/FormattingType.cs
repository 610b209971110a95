namespace LORRAVIA.CommonCode
{
    /// <summary>
    /// Which part of an item a formatting setting applies to.
    /// </summary>
    public enum FormattingType
    {
        Background,
        Font,
    }
}

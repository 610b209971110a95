namespace LORRAVIA.CommonCode.Ribbons
{
    /// <summary>
    /// Marks the items that a ribbon shows.
    /// </summary>
    public interface IRibbonItemModel
    {
    }
}

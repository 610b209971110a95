namespace LORRAVIA.Charting
{
    /// <summary>
    /// A chart point: its argument (X or category) and its value (Y).
    /// </summary>
    public interface IHaveArgumentValue
    {
        object GetArgument();
        object GetValue();
    }
}

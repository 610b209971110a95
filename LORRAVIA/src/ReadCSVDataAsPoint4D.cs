namespace LORRAVIA
{
    /// <summary>
    /// Class that reads csv file with minimum requirement of having column 
    /// x, y, z, w (index order need NOT to be x, y, z, w)
    ///     The csv can have other columns, but only columns associate with methods
    /// will be used
    /// </summary>
    public class ReadCSVDataAsPoint4D : ReadCSVDataAsPoint<PointXYZW>
    {
        public ReadCSVDataAsPoint4D(string path, int batch_size = 100, int max_lines = int.MaxValue) 
            : base(path, 3, batch_size, max_lines) { }        
        /// <summary>
        /// Assign a specific column to update z of point
        /// </summary>
        /// <param name="col"></param>
        public void AssignColumnToZ(int col)
        {
            // Z is declared on the inherited PointXYZ, since PointXYZW itself declares only W.
            var z_col = new AssignedColumn(col, (mb, d) => mb.Z = d);
            assignColumnToUpdateMethod(z_col);
        }

        /// <summary>
        /// Assign a specific column to update w of point
        /// </summary>
        /// <param name="col"></param>
        public void AssignColumnToW(int col)
        {
            // Like the other coordinates, W must parse or the whole row is dropped.
            var z_col = new AssignedColumn(col, (mb, d) => mb.W = d);
            assignColumnToUpdateMethod(z_col);
        }
    }
    /// <summary>
    /// Adds W on top of PointXYZ, so one row can fill four coordinates.
    /// </summary>
    public class PointXYZW : PointXYZ
    {
        public double W;
    }
}

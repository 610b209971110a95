using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace LORRAVIA
{
    /// <summary>
    /// Class that reads csv file with minimum requirement of having column 
    /// x and y (index order need NOT to be x then y)
    ///     The csv can have other columns, but only columns associate with methods
    /// will be used
    /// </summary>
    public class ReadCSVDataAsPoint<T> : AsyncColumnAssignedCSVReader<T, double> where T : PointXY, new()
    {
        public ReadCSVDataAsPoint(string path, int n_cols = 2, int batch_size = 100, int max_lines = int.MaxValue)
        : base(path, n_cols, batch_size, max_lines, true)
        {

        }
        protected override Task<List<T>> createTask(IList<string> txts, int cap = 0)
        {
            // Returns null instead of a task when there are no rows, no column assignments or
            // invalid delimiters. The task returned is created but not started.
            if (txts == null || !txts.Any() || _columnToMethod == null || !validateDelimiters()) return null;

            return new Task<List<T>>(() =>
            {
                // cap only presizes the list. It does not limit how many points come back.
                List<T> result_container = new List<T>(cap);
                // Empty lines are skipped before splitting.
                foreach (var row in txts.Where(row=>!string.IsNullOrEmpty(row)))
                {
                    var split = row.Split(Delimiters);
                    T pt = new T();

                    // ensure all columns can be parsed
                    if(_columnToMethod.All(kv =>
                    {
                        var d = double.NaN;
                        // A column index past the end of this row counts as a failed parse instead
                        // of throwing.
                        var convert_success = split.ValidIndex(kv.col) && double.TryParse(split[kv.col], out d);
                        if (convert_success) kv.update_func(pt, d);
                        return convert_success;
                    }))
                    {
                        // A point is kept only if every assigned column parsed. All stops at the
                        // first failure and the partly filled point is discarded.
                        result_container.Add(pt);                        
                    }
                    
                }
                return result_container;
            });
        }
        /// <summary>
        /// Assign a specific column to update x position of point
        /// </summary>
        /// <param name="col"></param>
        public void AssignColumnToX(int col)
        {
            var x_col = new AssignedColumn(col, (mb, d)=> mb.X = d);
            assignColumnToUpdateMethod(x_col);
        }

        /// <summary>
        /// Assign a specific column to update y position of point
        /// </summary>
        /// <param name="col"></param>
        public void AssignColumnToY(int col)
        {
            var y_col = new AssignedColumn(col, (mb, d) => mb.Y = d);
            assignColumnToUpdateMethod(y_col);
        }        

    }
    public class PointXY 
    {
        public double X;
        public double Y;
    }
}

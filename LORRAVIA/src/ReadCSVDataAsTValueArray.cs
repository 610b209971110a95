/*
 * This class stores each row of data as TValue[], where each index represent each columns
 */
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Linq;

namespace LORRAVIA
{
    /// <summary>
    /// Each kept row becomes a TValue array sized by the number of assigned columns, and subclasses
    /// supply convertString to turn one field into a TValue.
    /// </summary>
    public abstract class ReadCSVDataAsTValueArray<TValue> : AsyncColumnAssignedCSVReader<TValue[], TValue>
    {
        protected abstract bool convertString(string txt, out TValue d);
        public ReadCSVDataAsTValueArray(string path, int n_cols = 0, int batch_size = 100, int max_lines = int.MaxValue) 
            : base(path, n_cols, batch_size, max_lines, true){ }
        protected override Task<List<TValue[]>> createTask(IList<string> txts, int cap = 0)
        {
            // Returning null instead of a task means there is nothing to parse: no lines, or
            // delimiters rejected by validateDelimiters.
            if (txts == null || !txts.Any() || !validateDelimiters()) return null;

            // Constructing with new Task leaves it unstarted, so the parsing runs only once Start
            // is called on it.
            return new Task<List<TValue[]>>(() =>
            {
                List<TValue[]> result_container = new List<TValue[]>(cap);
                foreach (var row in txts.Where(d => !string.IsNullOrEmpty(d)))
                {
                    var split = row.Split(Delimiters);                    
                    // The length comes from the assigned columns, not the fields in the row; with
                    // AssignColumnByOrder, column cols[i] fills slot i.
                    var row_res = new TValue[_columnToMethod.Count];                    

                    // ensure all columns can be parsed
                    if(_columnToMethod.All(kv=>
                    {
                        TValue value = default;
                        // All stops at the first failure, so one bad field drops the whole row and
                        // leaves later slots unwritten.
                        bool convert_success = split.ValidIndex(kv.col) && convertString(split[kv.col], out value);
                        if(convert_success) kv.update_func(row_res, value);
                        return convert_success;
                    }))
                    {
                        result_container.Add(row_res);
                    }
                }
                return result_container;
            });
        }
        #region column assigning
        /// <summary>
        /// assign T column 0 to first update method, col 1 to second, etc
        /// </summary>        
        public void AssignColumnByOrder(params int[] cols)
        {
            // A null array assigns no columns at all.
            if (cols == null) return;            
            // assign the columns by order of the array
            foreach(int index in Enumerable.Range(0, cols.Length))
            {
                // Each lambda captures its own loop index, so with cols {3, 0} field 3 goes to
                // slot 0 and field 0 goes to slot 1.
                var cur_column = new AssignedColumn(cols[index], (row, d) =>
                {
                    if (row!=null && row.ValidIndex(index))
                        row[index] = d;
                });
                assignColumnToUpdateMethod(cur_column);
            }
        }
        #endregion

    }
}

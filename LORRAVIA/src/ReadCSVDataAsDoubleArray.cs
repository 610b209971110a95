/*
 * Reads a CSV file into rows of doubles, keeping a row only when every assigned column parses with
 * double.TryParse.
 */
namespace LORRAVIA
{
    public class ReadCSVDataAsDoubleArray : ReadCSVDataAsTValueArray<double>
    {
        public ReadCSVDataAsDoubleArray(string path, int n_cols = 0, int batch_size = 100, int max_lines = int.MaxValue) : base(path, n_cols, batch_size, max_lines) { }
        protected override bool convertString(string txt, out double d)
        {
            return double.TryParse(txt, out d);
        }
    }
}

/*
 * Reads a CSV file into string rows; conversion never fails, so a non-empty row is dropped only
 * when the ValidIndex check fails.
 */
namespace LORRAVIA
{
    public class ReadCSVDataAsStringArray : ReadCSVDataAsTValueArray<string>
    {
        public ReadCSVDataAsStringArray(string path, int n_cols = 0, int batch_size = 100, int max_lines = int.MaxValue) 
            : base(path, n_cols, batch_size, max_lines) { }
        protected override bool convertString(string txt, out string d)
        {
            d = txt;
            return true;
        }
    }
}

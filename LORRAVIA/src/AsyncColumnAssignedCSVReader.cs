using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace LORRAVIA
{
    /// <summary>
    /// Reads a delimited text file in batches of lines, each batch parsed by a task from
    /// createTask, into rows of T. Columns are assigned to update methods, which set one part of
    /// a row from the column's parsed value.
    /// </summary>
    public abstract class AsyncColumnAssignedCSVReader<T, TValue>
    {
        /// <summary>
        /// A column index and the method that stores that column's value into a row.
        /// </summary>
        public class AssignedColumn
        {
            public readonly int col;
            public readonly Action<T, TValue> update_func;

            public AssignedColumn(int col, Action<T, TValue> update_func)
            {
                this.col = col;
                this.update_func = update_func;
            }
        }

        private readonly string _path;
        private readonly int _nCols;
        private readonly int _batchSize;
        private readonly int _maxLines;
        private readonly bool _hasHeaderRow;
        private string _firstDataLine;

        protected readonly List<AssignedColumn> _columnToMethod = new List<AssignedColumn>();

        /// <param name="n_cols">Columns every data line must have at least (0 for no minimum).</param>
        /// <param name="batch_size">Lines handed to each parsing task.</param>
        /// <param name="max_lines">Data lines read at most.</param>
        /// <param name="has_header_row">The first line names the columns and is not data.</param>
        protected AsyncColumnAssignedCSVReader(string path, int n_cols, int batch_size, int max_lines, bool has_header_row)
        {
            _path = path;
            _nCols = n_cols;
            _batchSize = Math.Max(1, batch_size);
            _maxLines = max_lines;
            _hasHeaderRow = has_header_row;
        }

        /// <summary>
        /// Characters that separate columns.
        /// </summary>
        public char[] Delimiters { get; set; } = { ',' };

        /// <summary>
        /// A task (not started) parsing the given lines into rows, or null when there is nothing
        /// to parse.
        /// </summary>
        protected abstract Task<List<T>> createTask(IList<string> txts, int cap = 0);

        /// <summary>
        /// A column assigned again replaces its earlier method.
        /// </summary>
        protected void assignColumnToUpdateMethod(AssignedColumn column)
        {
            _columnToMethod.RemoveAll(c => c.col == column.col);
            _columnToMethod.Add(column);
        }

        /// <summary>
        /// The delimiters are usable when there is at least one and, once a data line has been
        /// read, they split it into at least n_cols columns.
        /// </summary>
        protected bool validateDelimiters()
        {
            if (Delimiters == null || Delimiters.Length == 0)
            {
                return false;
            }
            return _firstDataLine == null || _firstDataLine.Split(Delimiters).Length >= _nCols;
        }

        /// <summary>
        /// Reads the file and returns the rows of every line whose assigned columns all parse,
        /// in file order.
        /// </summary>
        public async Task<List<T>> ReadAsync(CancellationToken cancellationToken = default)
        {
            var result = new List<T>();
            using var reader = new StreamReader(_path);
            if (_hasHeaderRow)
            {
                await reader.ReadLineAsync(cancellationToken);
            }
            int linesRead = 0;
            var batch = new List<string>(_batchSize);
            string line;
            while (linesRead < _maxLines && (line = await reader.ReadLineAsync(cancellationToken)) != null)
            {
                _firstDataLine ??= line;
                batch.Add(line);
                linesRead++;
                if (batch.Count == _batchSize)
                {
                    await RunBatch(batch, result);
                    batch = new List<string>(_batchSize);
                }
            }
            if (batch.Count > 0)
            {
                await RunBatch(batch, result);
            }
            return result;
        }

        private async Task RunBatch(List<string> batch, List<T> result)
        {
            var task = createTask(batch, batch.Count);
            if (task == null)
            {
                return;
            }
            task.Start();
            result.AddRange(await task);
        }
    }
}

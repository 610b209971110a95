namespace LORRAVIA.CommonCode
{
    /// <summary>
    /// Quick benchmarking interface
    /// </summary>
    public interface IBenchmark
    {
        /// <summary>
        /// Stops timing started by Start.
        /// </summary>
        void Stop();

        /// <summary>
        /// Asynchronous start, not thread safe...
        /// </summary>
        void Start(string name);
    }
}

// Stand-in for muParserNET's parser variable (an entry of Parser.Vars): written from the callers
// in this product, not from the library's source.
namespace muParserNET
{
    public class ParserVariable
    {
        internal ParserVariable(string name, double value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; }

        /// <summary>Read by every Eval and written by an assignment in the expression.</summary>
        public double Value { get; set; }
    }
}

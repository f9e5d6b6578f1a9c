// Stand-in for the B83 expression parser's Parameter: a named value that a formula reads.
namespace B83.ExpressionParser
{
    public class Parameter
    {
        public readonly string Name;
        public double Value { get; set; }

        public Parameter(string name)
        {
            Name = name;
        }
    }
}

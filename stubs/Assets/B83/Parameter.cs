// Stand-in for the B83 expression parser's Parameter: a value that a formula reads.
namespace B83.ExpressionParser
{
    public class Parameter
    {
        public double Value { get; set; }
    }
}

// Stand-in for the rest of the B83 expression parser (src/B83 holds only its delegates and
// IValue): EvaluateExpression parses a formula into an Expression. It throws when the text does
// not parse.
namespace B83.ExpressionParser
{
    public class ExpressionParser
    {
        public Expression EvaluateExpression(string aExp)
        {
            return new Expression(aExp);
        }
    }
}

// Stand-in for the B83 expression parser's Expression: a parsed formula with one Parameter for
// each name it uses; Value evaluates it with the parameters' current values. The arithmetic is
// handed on to NCalc; '^' is read as a power, as in the formulas written for this parser.
using System;
using System.Collections.Generic;

namespace B83.ExpressionParser
{
    public class Expression
    {
        readonly NCalc.Expression formula;

        public Dictionary<string, Parameter> Parameters = new Dictionary<string, Parameter>();

        public Expression(string text)
        {
            formula = new NCalc.Expression(text.Replace("^", "**"), NCalc.ExpressionOptions.IgnoreCaseAtBuiltInFunctions);
            foreach (string name in formula.GetParameterNames())
                Parameters[name] = new Parameter();
        }

        public double Value
        {
            get
            {
                foreach (KeyValuePair<string, Parameter> p in Parameters)
                    formula.Parameters[p.Key] = p.Value.Value;
                return Convert.ToDouble(formula.Evaluate());
            }
        }
    }
}

/*
 * Evaluates a formula typed in the inspector, with x bound to the given value. The text is parsed
 * once on first use and cached, so later edits to expressionText are not picked up. Empty text, or
 * a result that cannot convert to float, gives 0.
 */
using System;
using UnityEngine;

[Serializable]
public class VariableExpression
{
    public String expressionText;
    B83.ExpressionParser.Expression _expression;

    public float GetValue(float variable)
    {
        if (String.IsNullOrEmpty(expressionText)) {
            return 0;
        }

        if (_expression == null) {
            B83.ExpressionParser.ExpressionParser parser = new B83.ExpressionParser.ExpressionParser();
            _expression = parser.EvaluateExpression(expressionText);
        }

        _expression.Parameters["x"].Value = variable;
        float value = 0f;
        try {
            value = Convert.ToSingle(_expression.Value);
        } catch (Exception) {
        }
        return value;
    }

    /// <summary>
    /// Floors toward negative infinity, so 2.7 gives 2 and -0.5 gives -1.
    /// </summary>
    public int GetFlooredIntValue(float variable)
    {
        return Mathf.FloorToInt(GetValue(variable));
    }
}

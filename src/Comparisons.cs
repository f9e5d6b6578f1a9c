using UnityEngine;

public static class Comparisons
{
    public static bool Compare(float value, ComparisonOperator comparisonOperator, float threshold)
    {
        switch (comparisonOperator)
        {
            case ComparisonOperator.LessThan:
                return value < threshold;
            case ComparisonOperator.LessThanOrEqual:
                return value <= threshold;
            case ComparisonOperator.Equal:
                return Mathf.Approximately(value, threshold);
            case ComparisonOperator.GreaterThanOrEqual:
                return value >= threshold;
            case ComparisonOperator.GreaterThan:
                return value > threshold;
        }
        return false;
    }
}

/*
 * Declares delegates over any number of double arguments and a read-only double value interface.
 */
namespace B83.ExpressionParser
{
    public delegate double ExpressionDelegate(params double[] aParams);

    public delegate double[] MultiResultDelegate(params double[] aParams);

    public interface IValue
    {
        double Value { get; }
    }
}

/*
 * Enumerates value kinds (array, object, three numeric types, boolean, string, null) and three
 * member serialization modes.
 */
namespace Gaia.FullSerializer
{
    public enum fsDataType
    {
        Array,
        Object,
        Double,
        Int64,
        UInt64,
        Boolean,
        String,
        Null
    }

    public enum fsMemberSerialization
    {
        OptIn,
        OptOut,
        Default
    }
}

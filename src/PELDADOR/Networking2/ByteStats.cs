/*
 * Two settable integers, Count and Sum, with no behaviour of their own.
 */
namespace PELDADOR.Networking2
{
    public class ByteStats
    {
        public int Count { get; set; }
        public int Sum { get; set; }
    }
}

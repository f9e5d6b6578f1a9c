/*
 * Ties a ContextConnection to its Context so incoming buffers reach that context.
 */
namespace PELDADOR.Networking2
{
    public class ConnectionInfo
    {
        public ContextConnection ContextConnection { get; set; }
        /// <summary>
        /// Context and ContextConnection must both be set before calling.
        /// </summary>
        public void Receive(ByteBuffer byteBuffer)
        {
            Context.Receive(ContextConnection, byteBuffer);
        }

        public Context Context { get; set; }
    }
}

/*
 * Marks failures that arise in transaction handling; it only passes the message to
 * DatabaseLayerException.
 */
namespace EvriNix.DatabaseFramework
{
    public class TransactionException : DatabaseLayerException
    {
        public TransactionException(string message) : base(message)
        {   }
    }
}

namespace Jalrobex.Gemini
{
    /// <summary>
    /// Hands out 1, 2, ... maxValue, then starts again at 1. Safe to call from several threads.
    /// </summary>
    public class CyclicalTransactionIdGenerator : ITransactionIdGenerator
    {
        private readonly object idLock = new object();
        private readonly int maxValue;
        private int lastId;

        public CyclicalTransactionIdGenerator(int maxValue)
        {
            this.maxValue = maxValue;
        }

        public int GetNextTransactionId()
        {
            lock (idLock)
            {
                lastId = lastId >= maxValue ? 1 : lastId + 1;
                return lastId;
            }
        }
    }
}

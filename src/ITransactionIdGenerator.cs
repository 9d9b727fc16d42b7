/*
 * Supplies integer transaction identifiers, one per call.
 */
namespace Jalrobex.Gemini
{
    public interface ITransactionIdGenerator
    {
        int GetNextTransactionId();
    }
}

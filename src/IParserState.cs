/*
 * Parser state step: processing a line returns the state for the next line.
 */
namespace Jalrobex.Gemini
{
    public interface IParserState
    {
        IParserState ProcessIncomingLine(string payload);
    }
}

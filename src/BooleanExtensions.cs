namespace Jalrobex.Gemini
{
    internal static class BooleanExtensions
    {
        /// <summary>
        /// Gives 1 for true and 0 for false, as the device takes flags.
        /// </summary>
        internal static int AsInteger(this bool value)
        {
            return value ? 1 : 0;
        }
    }
}

namespace Jalrobex.Gemini
{
    /// <summary>
    /// Move Speed
    /// </summary>
    public enum MoveSpeed
    {
        /// <summary>
        /// Low Speed
        /// </summary>
        Low,

        /// <summary>
        /// High Speed
        /// </summary>
        High
    }
}

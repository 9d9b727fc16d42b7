namespace Jalrobex.Gemini
{
    /// <summary>
    /// Move direction
    /// </summary>
    public enum MoveDirection
    {
        /// <summary>
        /// Forward (clockwise + instrument angles)
        /// </summary>
        Forward,

        /// <summary>
        /// Reverse (counterclockwise, - instrument angles)
        /// </summary>
        Reverse
    }
}

#pragma warning disable 1591

namespace Jalrobex.Gemini
{
    /// <summary>
    /// The numeric values are explicit; Other sits apart at 99.
    /// </summary>
    public enum ResponseType
    {
        Error = 0,
        Status = 1,
        Configuration = 2,
        Movement = 3,
        Other = 99
    }
}

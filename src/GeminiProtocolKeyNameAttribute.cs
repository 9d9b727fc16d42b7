using System;

namespace Jalrobex.Gemini
{
    /// <summary>
    /// Names the reply key whose value fills the property.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class GeminiProtocolKeyNameAttribute : Attribute
    {
        public GeminiProtocolKeyNameAttribute(string keyName)
        {
            KeyName = keyName;
        }

        public string KeyName { get; private set; }
    }
}

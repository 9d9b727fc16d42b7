using System.Reflection;

namespace Jalrobex.Gemini
{
    /// <summary>
    /// Builds a record from a reply: each property marked with GeminiProtocolKeyName is set from
    /// the value under that key. A key the reply lacks leaves its property at the default.
    /// </summary>
    public static class PropertyBinder
    {
        public static T BindProperties<T>(this DeviceResponse response) where T : new()
        {
            var record = new T();
            foreach (var property in typeof(T).GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                var attribute = property.GetCustomAttribute<GeminiProtocolKeyNameAttribute>();
                if (attribute == null)
                {
                    continue;
                }
                var key = attribute.KeyName;
                if (!response.ContainsKey(key))
                {
                    continue;
                }
                if (property.PropertyType == typeof(int))
                {
                    property.SetValue(record, response.RawPayload.GetInteger(key));
                }
                else if (property.PropertyType == typeof(bool))
                {
                    property.SetValue(record, response.RawPayload.GetBoolean(key));
                }
                else
                {
                    property.SetValue(record, response.RawPayload.GetString(key));
                }
            }
            return record;
        }
    }
}

namespace Jalrobex.Gemini
{
    /// <summary>
    /// Addresses one device on the hub: its class ("H" hub, "R" rotator) and its number.
    /// </summary>
    public class DeviceIdentifier
    {
        public DeviceIdentifier(string deviceClass, int number)
        {
            Class = deviceClass;
            Number = number;
        }

        public string Class { get; private set; }

        public int Number { get; private set; }

        public override string ToString()
        {
            return Class + Number;
        }
    }
}

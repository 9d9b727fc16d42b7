using System;

namespace Jalrobex.Gemini.Example
{
    /// <summary>
    /// Connects a client to the hub, shows the hub and its rotator, and moves the rotator when a
    /// target (thousandths of a degree) is given. Usage: CONNECTION_STRING [TARGET].
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.Error.WriteLine(@"Usage: dotnet run --project example -- CONNECTION_STRING [TARGET]");
                return 2;
            }
            var manager = new ConnectionManager();
            manager.SetHubConnectionEndpoint(args[0]);
            var client = manager.GetNewClientId();
            manager.ConnectClient(client);
            try
            {
                var hub = manager.HubController;
                Console.WriteLine($"Hub firmware {hub.HubConfiguration.FirmwareVersion}, LED level {hub.HubConfiguration.LedBrightness}");
                var rotator = new Rotator(hub);
                Console.WriteLine($"Rotator {rotator.Nickname} at {rotator.Position}");
                if (args.Length > 1)
                {
                    rotator.MoveToRotator(int.Parse(args[1]));
                    Console.WriteLine($"Rotator moved to {rotator.Position}");
                }
            }
            finally
            {
                manager.DisconnectClient(client);
            }
            return 0;
        }
    }
}

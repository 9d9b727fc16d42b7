/*
 * Tracks clients by Guid, issuing new IDs, connecting and disconnecting them, counting connected
 * ones, and exposing a hub controller whose endpoint is set from a connection string.
 */
using System;

namespace Jalrobex.Gemini
{
    /// <summary>
    /// Interface for the connection manager
    /// </summary>
    public interface IConnectionManager
    {
        void ConnectClient(Guid clientId);

        void DisconnectClient(Guid clientId);

        Guid GetNewClientId();

        bool IsClientConnected(Guid clientId);

        int ConnectedClientCount { get; }
        
        void DisconnectAllClients();

        void SetHubConnectionEndpoint(string connectionString);

        HubController HubController { get; }
    }
}

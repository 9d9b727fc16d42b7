/*
 * Keeps the set of connected client ids under one lock. It asks the factory for the hub controller
 * when a new id connects, and releases the controller when a connected id leaves. HubController is
 * cleared once a release returns true. The expected order is SetHubConnectionEndpoint,
 * GetNewClientId, ConnectClient and then DisconnectClient, which is what Program does.
 */
using System;
using System.Collections.Generic;

namespace Jalrobex.Gemini
{
    /// <summary>
    /// Shares one hub connection between clients: the first connected client opens it and the
    /// last one to disconnect closes it.
    /// </summary>
    public class ConnectionManager : IConnectionManager
    {
        private readonly object clientLock = new object();
        private readonly HashSet<Guid> connectedClients = new HashSet<Guid>();
        private ReferenceCountedHubControllerFactory factory = new ReferenceCountedHubControllerFactory(null);

        public HubController HubController { get; private set; }

        public int ConnectedClientCount
        {
            get
            {
                lock (clientLock)
                {
                    return connectedClients.Count;
                }
            }
        }

        /// <summary>
        /// Disconnects every connected client before the new endpoint is taken.
        /// </summary>
        public void SetHubConnectionEndpoint(string connectionString)
        {
            lock (clientLock)
            {
                DisconnectAllClients();
                factory = new ReferenceCountedHubControllerFactory(connectionString);
            }
        }

        public Guid GetNewClientId()
        {
            return Guid.NewGuid();
        }

        public void ConnectClient(Guid clientId)
        {
            lock (clientLock)
            {
                // An id that is already connected returns here, so a second connect with the same
                // id takes the controller only once.
                if (connectedClients.Contains(clientId))
                {
                    return;
                }
                HubController = factory.GetHubController();
                connectedClients.Add(clientId);
            }
        }

        public void DisconnectClient(Guid clientId)
        {
            lock (clientLock)
            {
                // Remove is false for an unknown or already removed id, and && then skips the
                // release, so only ids that were connected ever release the controller.
                if (connectedClients.Remove(clientId) && factory.ReleaseHubController())
                {
                    HubController = null;
                }
            }
        }

        public bool IsClientConnected(Guid clientId)
        {
            lock (clientLock)
            {
                return connectedClients.Contains(clientId);
            }
        }

        public void DisconnectAllClients()
        {
            lock (clientLock)
            {
                // This loops over a copy because DisconnectClient removes ids from the set, and
                // changing a HashSet while enumerating it throws. C# locks are reentrant, so the
                // nested lock in DisconnectClient does not block this thread.
                foreach (var clientId in new List<Guid>(connectedClients))
                {
                    DisconnectClient(clientId);
                }
            }
        }
    }
}

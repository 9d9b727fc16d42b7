/*
 * Drives a hub over a communication channel by sending framed text commands and matching each
 * reply to the command that caused it. Every send stores a DeviceTransaction in PendingCommands
 * under a transaction ID before writing the command. Received lines go through an
 * RxParserStateMachine, whose finished responses reach HandleResponseAvailable; it marks the
 * transaction acknowledged or failed, completes it and removes it. Hub replies fill cached records
 * that the public properties fetch again when they are missing or stale. Replies are parsed only
 * after Open, because only Open subscribes to the channel's DataReceived event.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using NodaTime;

namespace Jalrobex.Gemini
{
    public class HubController
    {
        private readonly DeviceIdentifier DeviceId;

        /// <summary>
        /// Cache lifetimes: HubInfo is fetched again once it is older than 3 seconds, and either IP
        /// settings record once it is older than 4 seconds. The scan result has no lifetime and is
        /// replaced only after it has been cleared.
        /// </summary>
        private readonly Duration hubConfigurationTimeToLive = Duration.FromSeconds(3);
        private readonly Duration ipConfigTimeToLive = Duration.FromSeconds(4);
        private readonly RxParserStateMachine parser;
        private readonly ITransactionIdGenerator transactionIdGenerator;
        internal HubInfo HubInfo;
        internal HubWiFiScan WiFiScan;
        internal WiFiIPSettings LastWiFiIPSettings;
        internal HubIPSettings LastHubIPSettings;

        private ICommunicationChannel communicationChannel;
        /// <summary>
        /// -1 marks the serial number as not yet read. InvalidateConfigurationData resets it to -1,
        /// and a GETSER reply overwrites it.
        /// </summary>
        private int _SerialNumber = -1;

        public HubController(ICommunicationChannel communicationChannel, ITransactionIdGenerator generator)
        {
            this.communicationChannel = communicationChannel;
            transactionIdGenerator = generator;
            PendingCommands = new ConcurrentDictionary<int, DeviceTransaction>();
            // The hub's own identifier. HandleResponseAvailable checks its class "H" to send
            // replies into the caches instead of raising the TransactionCompleted event.
            DeviceId = new DeviceIdentifier("H", 1);
            parser = new RxParserStateMachine(HandleResponseAvailable);
        }

        internal ConcurrentDictionary<int, DeviceTransaction> PendingCommands { get; private set; }

        public HubInfo HubConfiguration
        {
            get
            {
                // Reading this property can block on a GETCFG round trip sent through
                // SendAndWaitForResponse. The read therefore throws TimeoutException when the hub
                // does not reply, and InvalidOperationException when the hub replies with an
                // error.
                if (HubInfo == null
                    || HubInfo.IsOlderThan(hubConfigurationTimeToLive))
                {
                    GetConfiguration();
                }
                return HubInfo;
            }
        }

        public HubWiFiScan HubScan
        {
            get
            {
                if (WiFiScan == null)
                {
                    GetScan();
                }
                return WiFiScan;
            }
        }


        public HubIPSettings CachedHubIPSettings
        {
            get
            {
                if (LastHubIPSettings == null ||
                    LastHubIPSettings.IsOlderThan(ipConfigTimeToLive))
                {
                    GetHubIPConfiguration();
                }
                return LastHubIPSettings;
            }
        }

        public WiFiIPSettings CachedWiFiIPSettings
        {
            get
            {
                if (LastWiFiIPSettings == null ||
                    LastWiFiIPSettings.IsOlderThan(ipConfigTimeToLive))
                {
                    GetWiFiIPConfiguration();
                }
                return LastWiFiIPSettings;
            }
        }

        public bool IsOpen => communicationChannel.IsOpen;

        private void HandleResponseAvailable(DeviceResponse response)
        {
            // A response whose header had no two-digit ID cannot be matched to any pending
            // command, so it is logged and dropped.
            if (!response.TransactionId.HasValue)
            {
                InternalLogger.LogMessage("Received response without transaction identifier", TraceLevel.Error);
                return;
            }

            var transactionId = response.TransactionId.Value;
            // A missing ID is logged here; the lookup below then throws KeyNotFoundException,
            // which is logged again before returning. The lookup keeps its own guard because
            // SendAsync can remove the entry on the caller's thread between this check and the
            // indexer.
            if (!PendingCommands.ContainsKey(transactionId))
            {
                InternalLogger.LogMessage(
                    $"Response had Transaction ID {transactionId} but there was no open transaction with that ID",
                    TraceLevel.Error);
            }
            DeviceTransaction transaction;
            try
            {
                transaction = PendingCommands[transactionId];
                transaction.Response = response;
            }
            catch (KeyNotFoundException ex)
            {
                InternalLogger.LogMessage($"Pending transaction id={transactionId} was deleted before it could be processed." + Environment.NewLine + ex, TraceLevel.Error);
                return;
            }

            // Any reply that contains an ERROR ID key counts as a failure. SendAndWaitForResponse
            // later reports its ERROR TEXT value as an InvalidOperationException.
            if (response.ContainsKey(@"ERROR ID"))
            {
                transaction.SetError();
            }
            else
            {
                transaction.SetAcknowledged();
            }

            // Replies for the hub itself update the caches; replies for any other device class go
            // to TransactionCompleted subscribers. SetCompleted is called only after that routing,
            // and the entry is then removed from PendingCommands.
            var targetDevice = transaction.TargetDevice;
            if (targetDevice.Class == @"H")
            {
                HandleHubResponse(transaction);
            }
            else
            {
                OnTransactionCompleted(transaction);
            }
            transaction.SetCompleted();
            PendingCommands.TryRemove(transaction.TransactionId, out _);
        }

        private void HandleHubResponse(DeviceTransaction transaction)
        {
            if (transaction.IsError)
            {
                return;
            }
            switch (transaction.CommandVerb)
            {
                case @"GETCFG":
                    HubInfo = PropertyBinder.BindProperties<HubInfo>(transaction.Response);
                    break;
                case @"GETNET":
                    WiFiScan = PropertyBinder.BindProperties<HubWiFiScan>(transaction.Response);
                    break;
                case @"GETHIP":
                    LastHubIPSettings = PropertyBinder.BindProperties<HubIPSettings>(transaction.Response);
                    break;
                case @"GETWIP":
                    LastWiFiIPSettings = PropertyBinder.BindProperties<WiFiIPSettings>(transaction.Response);
                    break;
                // Only the GETSER reply carries the serial number; other replies leave the caches.
                case @"GETSER":
                    _SerialNumber = PropertyBinder.BindProperties<SerialNumberResponse>(transaction.Response).SerialNumber;
                    break;
            }
        }

        public bool HasSerialNumberSupport
        {
            get
            {
                // Reads the HubInfo field rather than the HubConfiguration property, so it never
                // starts a fetch; with nothing cached the version counts as 0.0.0 and the result
                // is false. Example: "1.3.0" or "1.10" compares as at least 1.3.0 and gives true,
                // while "1.2.9" gives false.
                if (new Version(HubInfo?.FirmwareVersion ?? @"0.0.0") >= new Version(1, 3, 0))
                {
                    return true;
                }
                return false;
            }
        }

        public int SerialNumber
        {
            get
            {
                // Support depends on HubInfo already being cached. After Open or SetLedBrightness
                // clears the cache, this returns 0 until HubConfiguration has been read again.
                // When supported, a value of -1 starts a blocking GETSER request whose reply sets
                // _SerialNumber.
                if (HasSerialNumberSupport)
                {
                    if (_SerialNumber == -1)
                    {
                        this.SendAndWaitForResponse(DeviceId, @"GETSER");
                    }
                    return _SerialNumber;
                }
                else
                {
                    return 0;
                }
                
            }
        }

        /// <summary>
        /// Handlers run in subscription order and share one event-args object, and the first
        /// handler to set Handled stops the rest. An exception from one handler is logged and the
        /// next handler still runs. A transaction that no handler claims is logged as an error.
        /// </summary>
        protected virtual void OnTransactionCompleted(DeviceTransaction transaction)
        {
            // Copy to a temporary variable to be thread-safe.
            var e = new TransactionCompletedEventArgs(transaction);
            var handler = TransactionCompleted;
            if (handler != null)
            {
                foreach (var @delegate in handler.GetInvocationList())
                {
                    try
                    {
                        ((EventHandler<TransactionCompletedEventArgs>) @delegate).Invoke(this, e);
                        if (e.Handled)
                        {
                            break;
                        }
                    }
                    catch (Exception ex)
                    {
                        InternalLogger.LogMessage("Exception occurred in an event handler while raising StatusUpdate event \n" + ex,
                            TraceLevel.Error);
                    }
                }
            }
            if (!e.Handled)
            {
                InternalLogger.LogMessage(
                    $"Response of type {transaction.GetType()} received at {transaction.ValidAt}" +
                    $" was un-handled." + Environment.NewLine,
                    TraceLevel.Error);
            }
        }

        internal event EventHandler<TransactionCompletedEventArgs> TransactionCompleted;

        private void HandleCommunicationChannelDataReceived(object sender, DataReceivedEventArgs e)
        {
            // Records go to the parser one line at a time, in arrival order, because the parser's
            // state carries over between the lines of a multi-line response.
            if (e.ReceivedData == null) return;
            foreach (var record in e.ReceivedData)
            {
                parser.ProcessIncomingLine(record);
            }
        }

        public DeviceTransaction GetConfiguration()
        {
            return SendAndWaitForResponse(DeviceId, @"GETCFG");
        }

        public DeviceTransaction GetHubIPConfiguration()
        {
            return this.SendAndWaitForResponse(DeviceId, @"GETHIP");
        }

        public DeviceTransaction GetWiFiIPConfiguration()
        {
            return this.SendAndWaitForResponse(DeviceId, @"GETWIP");
        }

        public DeviceTransaction GetScan()
        {
            return SendAndWaitForResponse(DeviceId, @"GETNET");
        }

        /// <summary>
        /// The range is inclusive: 0 and 100 are accepted, while -1 and 101 throw before anything
        /// is sent.
        /// </summary>
        public void SetLedBrightness(int level)
        {
            if (level < 0 || level > 100)
            {
                throw new ArgumentException(@"Acceptable range of values is 0..100", nameof(level));
            }
            SendAndWaitForResponse(DeviceId, @"SETLED", level);
            // Clearing the cached configuration makes the next HubConfiguration read fetch the new
            // LedBrightness. It also resets the cached serial number.
            InvalidateConfigurationData();
        }

        private void InvalidateConfigurationData()
        {
            _SerialNumber = -1;
            this.HubInfo = null;
        }

        public void Open()
        {
            InvalidateConfigurationData();
            communicationChannel.Open();
            communicationChannel.DataReceived += HandleCommunicationChannelDataReceived;
        }

        public void Close()
        {
            communicationChannel.DataReceived -= HandleCommunicationChannelDataReceived;
            communicationChannel.Close();
        }

        public DeviceTransaction SendAsync(DeviceIdentifier deviceId, string commandVerb, object payload = null, bool resend = true)
        {
            // The transaction is stored under its ID before the command is written, so
            // HandleResponseAvailable can match a reply that arrives immediately.
            var id = transactionIdGenerator.GetNextTransactionId();
            var transaction = new DeviceTransaction(id, commandVerb, deviceId, payload);
            PendingCommands[transaction.TransactionId] = transaction;
            var rawCommand = transaction.GetFramedCommand();
            communicationChannel.Send(rawCommand);
            if (!transaction.WaitForAcknowledgment())
            {
                InternalLogger.LogMessage(
                    $@"Transaction tid={transaction.TransactionId} was not acknowledged and timed out",
                    TraceLevel.Error);
                // With resend enabled, up to three more attempts reuse the same ID. Each attempt
                // builds a new DeviceTransaction that replaces the dictionary entry, so there are
                // at most four sends, and the loop stops at the first acknowledged attempt. The
                // transaction returned is always the last one sent.
                if (resend)
                {
                    for (var n = 0; n < 3; n++)
                    {
                        transaction = new DeviceTransaction(id, commandVerb, deviceId, payload);
                        PendingCommands[transaction.TransactionId] = transaction;
                        rawCommand = transaction.GetFramedCommand();
                        communicationChannel.Send(rawCommand);
                        if (transaction.WaitForAcknowledgment()) break;
                        InternalLogger.LogMessage($"Resend {n} Failed for {transaction.TransactionId}", TraceLevel.Error);
                    }
                }
            }
            // Finished or timed-out entries are removed here. An entry that is still pending
            // stays, so a late reply can still complete it.
            if (transaction.Completed || transaction.TimedOut)
            {
                PendingCommands.TryRemove(transaction.TransactionId, out _);
            }
            return transaction;
        }

        public DeviceTransaction SendAndWaitForResponse(DeviceIdentifier device, string command, object payload = null, bool resend = true)
        {
            var transaction = SendAsync(device, command, payload, resend);
            // Unlike SendAsync, this waits for the full response. It throws TimeoutException when
            // none arrives, and InvalidOperationException carrying the hub's ERROR TEXT when the
            // reply is an error.
            if (!transaction.WaitForResponse())
            {
                throw new TimeoutException("The device did not respond in the allotted time").AddTransactionDetails(transaction);
            }
            if (transaction.IsError)
            {
                throw new InvalidOperationException(transaction.Response[@"ERROR TEXT"]).AddTransactionDetails(transaction);
            }
            return transaction;
        }

        public void FactoryReset()
        {
            // The reset command is sent once, without resend and without waiting for its response.
            // The blocking GETCFG that follows then reloads HubInfo.
            SendAsync(DeviceId, @"RESETH", null, false);
            GetConfiguration();
        }

        public void ResetWiredEthernet()
        {
            SendAsync(DeviceId, @"SIPRST", null, false);
        }

        public void PerformWiFiScan()
        {
            SendAndWaitForResponse(DeviceId, @"WFSCAN");
            WiFiScan = null;
        }

        public void AdvanceScanBuffer()
        {
            SendAndWaitForResponse(DeviceId, @"NXTNET");
            WiFiScan = null;
        }

        public void ConfigureHubIPSettings(IPAddress DefaultIP, IPAddress DefaultMask, IPAddress Gateway, bool UseDHCP)
        {
            // Each setting is sent and waited on in turn, and SAVEIP goes last without resend. A
            // failed step throws and leaves the later settings unsent and unsaved. A null address
            // throws when ToString is called, before its own command is sent.
            SendAndWaitForResponse(DeviceId, @"SETSIP", DefaultIP.ToString());
            SendAndWaitForResponse(DeviceId, @"SETHSM", DefaultMask.ToString());
            SendAndWaitForResponse(DeviceId, @"SETHSG", Gateway.ToString());
            SendAndWaitForResponse(DeviceId, @"SETHSD", UseDHCP ? 1 : 0);
            SendAndWaitForResponse(DeviceId, @"SAVEIP", null, false);
        }

        public void ConfigureWiFiIPSettings(IPAddress DefaultIP, IPAddress DefaultMask, IPAddress Gateway, bool UseDHCP)
        {
            SendAndWaitForResponse(DeviceId, @"SETWIP", DefaultIP.ToString());
            SendAndWaitForResponse(DeviceId, @"SETWSM", DefaultMask.ToString());
            SendAndWaitForResponse(DeviceId, @"SETWSG", Gateway.ToString());
            SendAndWaitForResponse(DeviceId, @"SETWSD", UseDHCP ? 1 : 0);
            SendAndWaitForResponse(DeviceId, @"SAVEWF", null, false);
        }

        public void ConfigureWiFi(string serviceSetIdentifier, char securityType, string securityKey, int keyIndex = 1)
        {
            // The SSID must be 1 to 32 characters and the key index 1 to 4. The security type and
            // key are passed on unchecked.
            if (string.IsNullOrEmpty(serviceSetIdentifier))
            {
                throw new ArgumentException(@"SSID must not be null or empty", nameof(serviceSetIdentifier));
            }
            if (serviceSetIdentifier.Length > 32)
            {
                throw new ArgumentException(@"SSID must not be more than 32 characters", nameof(serviceSetIdentifier));
            }
            if (keyIndex < 1 || keyIndex > 4)
            {
                throw new ArgumentOutOfRangeException(nameof(keyIndex), keyIndex, @"WEP key index must be in the range 1..4"); 
            }
            // These five commands use SendAsync, so each one waits only for acknowledgment, with
            // resends. An error reply from the hub is not raised to the caller.
            SendAsync(DeviceId, @"WFSSID", serviceSetIdentifier);
            SendAsync(DeviceId, @"WFSECM", securityType);
            SendAsync(DeviceId, @"WFSECK", securityKey);
            SendAsync(DeviceId, @"WFWEPK", keyIndex);
            SendAsync(DeviceId, @"PUSHWF");
        }

        public void ResetWiFiControllerToDefaults()
        {
            SendAndWaitForResponse(DeviceId, @"WRESET", null, false);
        }

        public void SetCommunicationsChannel(ICommunicationChannel channel)
        {
            // The previous channel is disposed, and the new one is neither opened nor subscribed
            // here. Open must be called afterwards for replies to be parsed.
            if (communicationChannel != null)
            {
                communicationChannel.Dispose();
            }
            this.communicationChannel = channel;
        }
    }
}

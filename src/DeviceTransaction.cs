using System.Threading;

namespace Jalrobex.Gemini
{
    /// <summary>
    /// One command sent to a device and the reply that completes it. The reply path sets the
    /// acknowledged and completed signals; the sender blocks on them until a timeout.
    /// </summary>
    public class DeviceTransaction : TimeStampedDataRecord
    {
        internal const int AcknowledgmentTimeoutMilliseconds = 2000;
        internal const int ResponseTimeoutMilliseconds = 2000;
        private readonly ManualResetEventSlim acknowledged = new ManualResetEventSlim(false);
        private readonly ManualResetEventSlim completed = new ManualResetEventSlim(false);
        private readonly object payload;

        public DeviceTransaction(int transactionId, string commandVerb, DeviceIdentifier targetDevice, object payload)
        {
            TransactionId = transactionId;
            CommandVerb = commandVerb;
            TargetDevice = targetDevice;
            this.payload = payload;
        }

        public int TransactionId { get; private set; }

        public string CommandVerb { get; private set; }

        public DeviceIdentifier TargetDevice { get; private set; }

        public DeviceResponse Response { get; set; }

        public bool Completed => completed.IsSet;

        public bool TimedOut { get; private set; }

        public bool IsError { get; private set; }

        /// <summary>
        /// Example: ("R", 1), id 5, "MOVEPA", 180000 gives "&lt;R105MOVEPA180000&gt;".
        /// </summary>
        public string GetFramedCommand()
        {
            return string.Format(Protocol.CmdFormattingTemplate, TargetDevice.Class, TargetDevice.Number, TransactionId, CommandVerb, payload);
        }

        public void SetAcknowledged()
        {
            acknowledged.Set();
        }

        /// <summary>
        /// An error reply acknowledges the command too.
        /// </summary>
        public void SetError()
        {
            IsError = true;
            acknowledged.Set();
        }

        public void SetCompleted()
        {
            completed.Set();
        }

        public bool WaitForAcknowledgment()
        {
            return Wait(acknowledged, AcknowledgmentTimeoutMilliseconds);
        }

        public bool WaitForResponse()
        {
            return Wait(completed, ResponseTimeoutMilliseconds);
        }

        private bool Wait(ManualResetEventSlim signal, int timeoutMilliseconds)
        {
            if (signal.Wait(timeoutMilliseconds))
            {
                return true;
            }
            TimedOut = true;
            return false;
        }
    }
}

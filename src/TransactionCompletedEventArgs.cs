/*
 * Event data carrying a completed device transaction plus a mutable Handled flag that starts
 * false.
 */
using System;

namespace Jalrobex.Gemini
{
    internal class TransactionCompletedEventArgs : EventArgs
    {
        internal TransactionCompletedEventArgs(DeviceTransaction transaction)
        {
            Transaction = transaction;
        }

        internal DeviceTransaction Transaction { get; private set; }

        internal bool Handled { get; set; }
    }
}

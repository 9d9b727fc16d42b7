using System;

namespace Jalrobex.Gemini
{
    internal static class ExceptionExtensions
    {
        /// <summary>
        /// Records which transaction failed in the exception's Data and returns the exception.
        /// </summary>
        internal static Exception AddTransactionDetails(this Exception exception, DeviceTransaction transaction)
        {
            exception.Data[@"TransactionId"] = transaction.TransactionId;
            exception.Data[@"CommandVerb"] = transaction.CommandVerb;
            exception.Data[@"TargetDevice"] = transaction.TargetDevice.ToString();
            exception.Data[@"FramedCommand"] = transaction.GetFramedCommand();
            return exception;
        }
    }
}

/*
 * Reports a position outside an allowed step range. It carries the upper and lower bounds as
 * properties and adds them to the serialized data.
 */
using System;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace Jalrobex.Gemini
{
    [Serializable]
    public sealed class PositionOutOfRangeException : ArgumentOutOfRangeException, ISerializable
    {
        public PositionOutOfRangeException()
        {
        }

        /// <summary>
        /// min defaults to 0 and is stored only in MinValue; the message text is built from actual
        /// and max alone.
        /// </summary>
        public PositionOutOfRangeException(string paramName, int actual, int max, int min = 0)
            : base(paramName, actual,
                $"The specified position [{actual}] is outside the allowable range of [0] to [{max}] steps.")
        {
            MinValue = min;
            MaxValue = max;
        }

        public int MaxValue { get; private set; }

        public int MinValue { get; private set; }

        [SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.SerializationFormatter)]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // Both bounds are written under their property names, after the base exception's data.
            if (info == null) throw new ArgumentNullException(nameof(info));
            base.GetObjectData(info, context);
            info.AddValue(nameof(MaxValue), MaxValue, typeof(int));
            info.AddValue(nameof(MinValue), MinValue, typeof(int));
        }
    }
}

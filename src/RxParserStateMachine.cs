/*
 * Turns a stream of received text lines into DeviceResponse objects using two states.
 * WaitingForStart ignores lines until a header line appears. GatheringPayload then collects each
 * following line into the response until an END line, passes the finished response to the
 * constructor's callback and returns to waiting. Each state returns the state for the next line,
 * and ProcessIncomingLine stores it, so lines must be fed one at a time in arrival order.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text.RegularExpressions;

namespace Jalrobex.Gemini
{
    public class RxParserStateMachine
    {
        /// <summary>
        /// A header is a line that is exactly "!" or "!" followed by two digits. "!07" gives
        /// transaction ID 7 and "!" gives a response with no ID, while "!7" and "!123" are not
        /// headers.
        /// </summary>
        private static readonly Regex ParseResponseHeader = new Regex(@"^!(?<TID>\d\d)?$");
        private readonly Action<DeviceResponse> notifyResponseAccepted;
        internal IParserState CurrentState;

        internal RxParserStateMachine(Action<DeviceResponse> responseDecodedAction)
        {
            notifyResponseAccepted = responseDecodedAction;
            CurrentState = new WaitingForStart(this);
        }

        private void NotifyResponse(DeviceResponse response)
        {
            notifyResponseAccepted(response);
        }

        public void ProcessIncomingLine(string rxLine)
        {
            var state = CurrentState;
            var newState = CurrentState.ProcessIncomingLine(rxLine);
            if (!ReferenceEquals(state, newState))
            {
                CurrentState = newState;
            }
        }

        private IParserState DetectStartOfResponseMarker(string payload)
        {
            var match = ParseResponseHeader.Match(payload);
            if (!match.Success)
            {
                return null;
            }
            // int.Parse cannot fail here, because the group matched exactly two digits.
            if (match.Groups[@"TID"].Success)
            {
                var transactionId = int.Parse(match.Groups[@"TID"].Value);
                return new GatheringPayload(this, payload, transactionId);
            }
            return new GatheringPayload(this, payload);
        }

        public class GatheringPayload : IParserState
        {
            private readonly RxParserStateMachine owner;
            internal readonly DeviceResponse response;

            public GatheringPayload(RxParserStateMachine owner, string header, int? transactionId = null)
            {
                this.owner = owner;
                response = new DeviceResponse(transactionId);
                response.RawPayload.Add(header);
            }

            public IParserState ProcessIncomingLine(string payload)
            {
                // A header that arrives in the middle of a response starts a fresh response; the
                // partial one is dropped without any notification.
                var newState = owner.DetectStartOfResponseMarker(payload);
                if (newState != null)
                {
                    return newState;
                }
                // Every gathered line is kept in RawPayload, including END and lines that fail to
                // parse. Only END finishes the response.
                response.RawPayload.Add(payload);
                if (payload == @"END")
                {
                    return EndOfPayloadReceived();
                }
                // A line that is not in key=value form is logged and skipped, and gathering
                // continues.
                try
                {
                    var nvp = CreateKeyValuePair(payload);
                    response[nvp.Key] = nvp.Value;
                }
                catch (ArgumentException ex)
                {
                    InternalLogger.LogMessage(
                        @"Exception parsing response payload [" + payload + @"]: " + ex.Message + Environment.NewLine,
                        TraceLevel.Error);
                }
                return this;
            }

            /// <summary>
            /// The callback runs before the state switches back, on the same call that delivered
            /// END.
            /// </summary>
            protected IParserState EndOfPayloadReceived()
            {
                owner.NotifyResponse(response);
                return new WaitingForStart(owner);
            }

            private static KeyValuePair<string, string> CreateKeyValuePair(string record)
            {
                // Uses the same splitting rules as ParseCollectionExtensions: the first '='
                // separates key and value, both are trimmed, and a missing key or value throws
                // ArgumentException.
                var idx = record.IndexOf('=');
                var len = record.Length;
                if (len - idx - 1 < 1)
                {
                    throw new ArgumentException(@"The record does not appear to contain a value.");
                }
                if (idx < 0)
                {
                    throw new ArgumentException(@"No equals sign found, unable to parse the record.");
                }
                if (idx < 1)
                {
                    throw new ArgumentException(@"The record does not appear to contain a key.");
                }
                var key = record.Substring(0, idx).Trim();
                var value = record.Substring(idx + 1).Trim();
                if (string.IsNullOrEmpty(key))
                {
                    throw new ArgumentException(@"The record does not appear to contain a valid key name.");
                }
                return new KeyValuePair<string, string>(key, value);
            }
        }

        public class WaitingForStart : IParserState
        {
            private readonly RxParserStateMachine owner;

            public WaitingForStart(RxParserStateMachine owner)
            {
                this.owner = owner;
            }

            public IParserState ProcessIncomingLine(string payload)
            {
                // Non-header lines are discarded while waiting, and the same state instance is
                // kept.
                return owner.DetectStartOfResponseMarker(payload) ?? this;
            }
        }
    }
}

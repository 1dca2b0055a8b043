/*
 * Models STOMP frames as a command plus a mutable header dictionary and a string body, with
 * subclasses per command whose typed properties are views over named headers rather than separate
 * fields. Reading a missing header returns null or a default, and setting null removes the header,
 * so a frame holds only headers that have values. Create picks the subclass for a parsed command.
 * The version and heart-beat helpers convert between header text and the enum and settings types.
 */
using System;
using System.Collections.Generic;

namespace Stomp.Frames
{
    /// <summary>
    /// A STOMP frame: its command, headers and body. The typed
    /// properties of the frames below read and write their headers.
    /// </summary>
    public class StompFrameBase
    {
        public StompFrameBase(StompCommand command)
        {
            Command = command;
        }

        public StompCommand Command { get; }
        /// <summary>
        /// This is the single store for every header; typed properties read and write here, so a
        /// header set by name and the matching property always agree.
        /// </summary>
        public IDictionary<string, string> Headers { get; } = new Dictionary<string, string>();
        public string Body { get; set; }

        public string Receipt
        {
            get => GetHeader("receipt");
            set => SetHeader("receipt", value);
        }

        protected string GetHeader(string name)
        {
            return Headers.TryGetValue(name, out var value) ? value : null;
        }

        /// <summary>
        /// Null removes the header instead of storing null, so a property set to null leaves no
        /// line in the serialized frame.
        /// </summary>
        protected void SetHeader(string name, string value)
        {
            if (value == null)
                Headers.Remove(name);
            else
                Headers[name] = value;
        }

        public override string ToString()
        {
            // Each header entry prints as a key-value pair, for example [SEND [destination, /q]].
            return "[" + Command + " " + string.Join(", ", Headers) + "]";
        }

        /// <summary>
        /// Connect and Stomp share one class and keep their own command. Commands without a case
        /// here, such as Error or Nack, get a plain base frame with only generic header access.
        /// </summary>
        internal static StompFrameBase Create(StompCommand command)
        {
            switch (command)
            {
                case StompCommand.Connect:
                case StompCommand.Stomp:
                    return new StompConnectFrame(command);
                case StompCommand.Connected: return new StompConnectedFrame();
                case StompCommand.Send: return new StompSendFrame();
                case StompCommand.Subscribe: return new StompSubscribeFrame();
                case StompCommand.Ack: return new StompAckFrame();
                case StompCommand.Disconnect: return new StompDisconnectFrame();
                case StompCommand.Message: return new StompMessageFrame();
                case StompCommand.Receipt: return new StompReceiptFrame();
                case StompCommand.Heartbeat: return new StompHeartbeatFrame();
                default: return new StompFrameBase(command);
            }
        }
    }

    public class StompConnectFrame : StompFrameBase
    {
        public StompConnectFrame(StompCommand command) : base(command)
        {
        }

        public StompVersion AcceptVersion
        {
            get => ParseVersion(GetHeader("accept-version"));
            set => SetHeader("accept-version", VersionText(value));
        }

        public string Host
        {
            get => GetHeader("host");
            set => SetHeader("host", value);
        }

        public StompHeartbeatSettings Heartbeat
        {
            get => StompHeartbeatSettings.Parse(GetHeader("heart-beat"));
            // A null setting removes the header through SetHeader.
            set => SetHeader("heart-beat", value?.ToString());
        }

        /// <summary>
        /// Every value other than 1.0 and 1.1 maps to "1.2".
        /// </summary>
        internal static string VersionText(StompVersion version)
        {
            switch (version)
            {
                case StompVersion.Version_1_0: return "1.0";
                case StompVersion.Version_1_1: return "1.1";
                default: return "1.2";
            }
        }

        /// <summary>
        /// A missing or unrecognized version, null included, reads as 1.2, so an absent header
        /// looks like the newest version.
        /// </summary>
        internal static StompVersion ParseVersion(string text)
        {
            if (text == "1.0") return StompVersion.Version_1_0;
            if (text == "1.1") return StompVersion.Version_1_1;
            return StompVersion.Version_1_2;
        }
    }

    public class StompConnectedFrame : StompFrameBase
    {
        public StompConnectedFrame() : base(StompCommand.Connected)
        {
        }

        public StompVersion Version => StompConnectFrame.ParseVersion(GetHeader("version"));

        public string Session => GetHeader("session");

        /// <summary>
        /// This is null when the server sends no heart-beat header or a malformed one.
        /// </summary>
        public StompHeartbeatSettings Heartbeat => StompHeartbeatSettings.Parse(GetHeader("heart-beat"));
    }

    public class StompSendFrame : StompFrameBase
    {
        public StompSendFrame() : base(StompCommand.Send)
        {
        }

        public string Destination
        {
            get => GetHeader("destination");
            set => SetHeader("destination", value);
        }

        public int ContentLength
        {
            // A missing or non-numeric header reads as 0.
            get => int.TryParse(GetHeader("content-length"), out var length) ? length : 0;
            // The setter always writes a header, so setting 0 emits content-length:0 rather than
            // removing it.
            set => SetHeader("content-length", value.ToString());
        }
    }

    public class StompSubscribeFrame : StompFrameBase
    {
        public StompSubscribeFrame() : base(StompCommand.Subscribe)
        {
        }

        public string Destination
        {
            get => GetHeader("destination");
            set => SetHeader("destination", value);
        }

        public string SubscriptionId
        {
            get => GetHeader("id");
            set => SetHeader("id", value);
        }

        public StompAcknowledgeMode AcknowledgeMode
        {
            get
            {
                var ack = GetHeader("ack");
                // Anything other than client or client-individual, a missing header included,
                // reads as Auto.
                return ack == "client" ? StompAcknowledgeMode.ClientSingle
                    : ack == "client-individual" ? StompAcknowledgeMode.ClientIndividual
                    : StompAcknowledgeMode.Auto;
            }
            // The setter always writes one of the three texts, so Auto emits ack:auto explicitly.
            set => SetHeader("ack", value == StompAcknowledgeMode.ClientSingle ? "client"
                : value == StompAcknowledgeMode.ClientIndividual ? "client-individual"
                : "auto");
        }
    }

    public class StompAckFrame : StompFrameBase
    {
        public StompAckFrame() : base(StompCommand.Ack)
        {
        }

        /// <summary>
        /// The ack header of the MESSAGE being acknowledged.
        /// </summary>
        public string Id
        {
            get => GetHeader("id");
            set => SetHeader("id", value);
        }

        public string SubscriptionId
        {
            // Unlike SUBSCRIBE, where the subscription id is the id header, ACK carries it under
            // subscription.
            get => GetHeader("subscription");
            set => SetHeader("subscription", value);
        }
    }

    public class StompDisconnectFrame : StompFrameBase
    {
        public StompDisconnectFrame() : base(StompCommand.Disconnect)
        {
        }
    }

    public class StompMessageFrame : StompFrameBase
    {
        public StompMessageFrame() : base(StompCommand.Message)
        {
        }

        public string MessageId => GetHeader("message-id");
        public string Destination => GetHeader("destination");
        public string SubscriptionId => GetHeader("subscription");
        /// <summary>
        /// This is the value to copy into an ACK frame's Id.
        /// </summary>
        public string Ack => GetHeader("ack");
    }

    public class StompReceiptFrame : StompFrameBase
    {
        public StompReceiptFrame() : base(StompCommand.Receipt)
        {
        }

        public string ReceiptId => GetHeader("receipt-id");
    }

    public class StompHeartbeatFrame : StompFrameBase
    {
        public StompHeartbeatFrame() : base(StompCommand.Heartbeat)
        {
        }
    }
}

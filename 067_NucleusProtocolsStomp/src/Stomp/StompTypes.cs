using System;
using System.Text;

namespace Stomp
{
    /// <summary>
    /// STOMP 1.2 commands; Heartbeat stands for the bare end-of-line a peer sends to keep the
    /// connection alive.
    /// </summary>
    public enum StompCommand
    {
        Connect,
        Stomp,
        Connected,
        Send,
        Subscribe,
        Unsubscribe,
        Ack,
        Nack,
        Begin,
        Commit,
        Abort,
        Disconnect,
        Message,
        Receipt,
        Error,
        Heartbeat
    }

    /// <summary>
    /// The SUBSCRIBE ack header: auto, client (cumulative) or client-individual.
    /// </summary>
    public enum StompAcknowledgeMode
    {
        Auto,
        ClientSingle,
        ClientIndividual
    }

    public enum StompVersion
    {
        Version_1_0,
        Version_1_1,
        Version_1_2
    }

    public static class StompConstants
    {
        public static readonly Encoding Encoding = new UTF8Encoding(false);
    }

    /// <summary>
    /// The heart-beat header: how often this side can send beats and how often it wants to
    /// receive them, in milliseconds, 0 meaning never.
    /// </summary>
    public sealed class StompHeartbeatSettings
    {
        public StompHeartbeatSettings(int sendIntervalMs, int receiveIntervalMs)
        {
            SendIntervalMs = sendIntervalMs;
            ReceiveIntervalMs = receiveIntervalMs;
        }

        public int SendIntervalMs { get; }
        public int ReceiveIntervalMs { get; }

        /// <summary>
        /// STOMP 1.2 heart-beating: a direction is on only when both sides allow it, at the larger
        /// of the two intervals. A missing server header turns heart-beating off.
        /// </summary>
        public StompHeartbeatSettings NegotiateWith(StompHeartbeatSettings server)
        {
            server = server ?? new StompHeartbeatSettings(0, 0);
            return new StompHeartbeatSettings(
                Negotiate(SendIntervalMs, server.ReceiveIntervalMs),
                Negotiate(ReceiveIntervalMs, server.SendIntervalMs));
        }

        public static StompHeartbeatSettings Parse(string value)
        {
            var parts = (value ?? string.Empty).Split(',');
            if (parts.Length != 2 || !int.TryParse(parts[0].Trim(), out var send) || !int.TryParse(parts[1].Trim(), out var receive))
                return null;
            return new StompHeartbeatSettings(send, receive);
        }

        private static int Negotiate(int mine, int theirs)
        {
            return mine == 0 || theirs == 0 ? 0 : Math.Max(mine, theirs);
        }

        public override string ToString()
        {
            return SendIntervalMs + "," + ReceiveIntervalMs;
        }
    }
}

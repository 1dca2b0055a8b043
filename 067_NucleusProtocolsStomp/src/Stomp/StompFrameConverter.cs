/*
 * Serializes frames to the STOMP wire layout and parses received byte arrays back into frame
 * objects. GetFrameBytes writes the command name, each header line, a blank line, the UTF-8 body
 * and a trailing NUL. GetFrame reverses this, treating bare end-of-lines as a heart-beat and
 * taking the body either by content-length or up to the first NUL. Neither escapes nor unescapes
 * CONNECT and CONNECTED frames.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Stomp.Frames;

namespace Stomp
{
    /// <summary>
    /// Writes and reads STOMP 1.2 frames: command line, header lines, empty line, body, NUL.
    /// Header values are escaped in every frame but CONNECT and CONNECTED, as the spec asks.
    /// </summary>
    public class StompFrameConverter
    {
        /// <summary>
        /// The table maps every command but Heartbeat, which is written as a lone end-of-line and
        /// never appears as a name. ParseCommand searches the same table in reverse.
        /// </summary>
        private static readonly Dictionary<StompCommand, string> CommandNames = new Dictionary<StompCommand, string>
        {
            {StompCommand.Connect, "CONNECT"},
            {StompCommand.Stomp, "STOMP"},
            {StompCommand.Connected, "CONNECTED"},
            {StompCommand.Send, "SEND"},
            {StompCommand.Subscribe, "SUBSCRIBE"},
            {StompCommand.Unsubscribe, "UNSUBSCRIBE"},
            {StompCommand.Ack, "ACK"},
            {StompCommand.Nack, "NACK"},
            {StompCommand.Begin, "BEGIN"},
            {StompCommand.Commit, "COMMIT"},
            {StompCommand.Abort, "ABORT"},
            {StompCommand.Disconnect, "DISCONNECT"},
            {StompCommand.Message, "MESSAGE"},
            {StompCommand.Receipt, "RECEIPT"},
            {StompCommand.Error, "ERROR"}
        };

        public byte[] GetFrameBytes(StompFrameBase frame)
        {
            if (frame == null)
                throw new ArgumentNullException(nameof(frame));
            // This check comes before the table lookup, since Heartbeat has no entry and would
            // throw KeyNotFoundException.
            if (frame.Command == StompCommand.Heartbeat)
                return new[] {(byte) '\n'};

            var escape = !IsConnectCommand(frame.Command);
            var text = new StringBuilder();
            text.Append(CommandNames[frame.Command]).Append('\n');
            foreach (var header in frame.Headers)
                text.Append(Escape(header.Key, escape)).Append(':').Append(Escape(header.Value, escape)).Append('\n');
            text.Append('\n');
            var head = StompConstants.Encoding.GetBytes(text.ToString());
            var body = StompConstants.Encoding.GetBytes(frame.Body ?? string.Empty);
            // The extra byte keeps its default of zero and becomes the terminating NUL; for
            // example, a body "hi" after a 20-byte head gives 23 bytes with index 22 zero.
            var bytes = new byte[head.Length + body.Length + 1];
            Array.Copy(head, bytes, head.Length);
            Array.Copy(body, 0, bytes, head.Length, body.Length);
            return bytes;
        }

        public StompFrameBase GetFrame(byte[] bytes)
        {
            if (bytes == null)
                throw new ArgumentNullException(nameof(bytes));
            var position = 0;
            // End-of-lines before a command are heart-beats.
            while (position < bytes.Length && (bytes[position] == '\n' || bytes[position] == '\r'))
                position++;
            // This is also true for an empty array, which therefore parses as a heart-beat.
            if (position == bytes.Length)
                return new StompHeartbeatFrame();

            var commandName = ReadLine(bytes, ref position);
            var command = ParseCommand(commandName);
            var frame = StompFrameBase.Create(command);
            var unescape = !IsConnectCommand(command);
            string line;
            // The loop reads header lines until the empty line that ends them; if that empty line
            // is missing, ReadLine throws.
            while ((line = ReadLine(bytes, ref position)).Length > 0)
            {
                // The line is split at the first raw colon, so any later colons stay in the value;
                // a colon at index 0, or no colon, means an empty or missing name and throws.
                var colon = line.IndexOf(':');
                if (colon <= 0)
                    throw new FormatException("Malformed STOMP header line: " + line);
                var name = Unescape(line.Substring(0, colon), unescape);
                // When a header repeats, only the first value counts.
                if (!frame.Headers.ContainsKey(name))
                    frame.Headers[name] = Unescape(line.Substring(colon + 1), unescape);
            }

            int bodyLength;
            // A content-length that fails to parse is ignored, and the NUL scan below is used
            // instead.
            if (frame.Headers.TryGetValue("content-length", out var contentLength) && int.TryParse(contentLength, out var declared))
            {
                // The declared length is bounds-checked against the bytes left; for example,
                // position 12 with content-length 5 needs at least 17 bytes.
                if (declared < 0 || position + declared > bytes.Length)
                    throw new FormatException("STOMP content-length exceeds the frame");
                bodyLength = declared;
            }
            else
            {
                // Without a length, the body runs to the first NUL, or to the end of the array if
                // there is none; for "SEND\n\nhi\0" the position is 6 and the NUL is at 8, so the
                // body is two bytes.
                var end = Array.IndexOf(bytes, (byte) 0, position);
                bodyLength = (end < 0 ? bytes.Length : end) - position;
            }
            frame.Body = StompConstants.Encoding.GetString(bytes, position, bodyLength);
            return frame;
        }

        private static bool IsConnectCommand(StompCommand command)
        {
            return command == StompCommand.Connect || command == StompCommand.Connected;
        }

        private static StompCommand ParseCommand(string name)
        {
            foreach (var pair in CommandNames)
                if (pair.Value == name)
                    return pair.Key;
            throw new FormatException("Unknown STOMP command: " + name);
        }

        private static string ReadLine(byte[] bytes, ref int position)
        {
            var end = Array.IndexOf(bytes, (byte) '\n', position);
            if (end < 0)
                throw new FormatException("STOMP frame ends before its headers end");
            var length = end - position;
            // A '\r' before the '\n' is dropped, so CRLF and LF line ends read the same.
            if (length > 0 && bytes[end - 1] == '\r')
                length--;
            var line = StompConstants.Encoding.GetString(bytes, position, length);
            position = end + 1;
            return line;
        }

        private static string Escape(string value, bool escape)
        {
            if (!escape || value == null)
                return value;
            // Backslash is replaced first, because replacing it later would double the backslashes
            // the other replacements insert.
            return value.Replace("\\", "\\\\").Replace("\r", "\\r").Replace("\n", "\\n").Replace(":", "\\c");
        }

        private static string Unescape(string value, bool unescape)
        {
            // The input is returned as is when it holds no backslash, which skips the copy.
            if (!unescape || value.IndexOf('\\') < 0)
                return value;
            var text = new StringBuilder(value.Length);
            for (var i = 0; i < value.Length; i++)
            {
                if (value[i] != '\\')
                {
                    text.Append(value[i]);
                    continue;
                }
                // A backslash as the last character has nothing to escape and throws.
                if (++i == value.Length)
                    throw new FormatException("STOMP header ends in an escape");
                // For example, the text a\cb becomes a:b; any other character after a backslash
                // throws FormatException.
                switch (value[i])
                {
                    case 'r': text.Append('\r'); break;
                    case 'n': text.Append('\n'); break;
                    case 'c': text.Append(':'); break;
                    case '\\': text.Append('\\'); break;
                    default: throw new FormatException("Undefined STOMP escape \\" + value[i]);
                }
            }
            return text.ToString();
        }
    }
}

using System;
using System.Collections.Generic;

namespace Slots.Common.Utils.Http
{
    /// <summary>
    /// The last responses of the program's HTTP calls, as text, for a crash report.
    /// </summary>
    public static class HttpResponseHolder
    {
        private const int MaxResponses = 10;
        private static readonly Queue<string> Responses = new Queue<string>();

        public static void Add(string response)
        {
            lock (Responses)
            {
                Responses.Enqueue(response);
                if (Responses.Count > MaxResponses)
                {
                    Responses.Dequeue();
                }
            }
        }

        public static string GetLastResponses()
        {
            lock (Responses)
            {
                return string.Join(Environment.NewLine, Responses);
            }
        }
    }
}

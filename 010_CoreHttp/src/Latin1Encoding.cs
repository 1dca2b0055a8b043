using System.Text;

namespace Core.Http
{
    public static class Latin1Encoding
    {
        /// <summary>
        /// ISO-8859-1: one byte a character.
        /// </summary>
        public static readonly Encoding Encoding = Encoding.Latin1;
    }
}

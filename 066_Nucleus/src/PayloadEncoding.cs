/*
 * A format provider that turns byte-array payloads into strings using a chosen text encoding.
 */
using System;
using System.Text;

namespace Nucleus
{
    public class PayloadEncoding : IFormatProvider, ICustomFormatter
    {
        public static readonly PayloadEncoding UTF8 = new PayloadEncoding(Encoding.UTF8);
        
        private readonly Encoding _encoding;            

        public PayloadEncoding(Encoding encoding)
        {
            _encoding = encoding;
        }

        /// <summary>
        /// Always returns this instance, whatever type is requested.
        /// </summary>
        public object GetFormat(Type formatType) => this;

        /// <summary>
        /// The format string is ignored. A null argument gives an empty string, a byte array is
        /// decoded (with UTF8, bytes 0x68 0x69 become "hi"), and any other type throws.
        /// </summary>
        public string Format(string format, object arg, IFormatProvider formatProvider)
        {
            if (ReferenceEquals(arg, null))
                return string.Empty;
            
            return arg is byte[] bytes 
                ? _encoding.GetString(bytes) 
                : throw new InvalidOperationException("Unsupported payload format");
        }
    }
}

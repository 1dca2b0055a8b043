/*
 * Builds vertex and fragment shader sources by putting one #define line per cap in front of each
 * file's text, which is read from the stream source by name.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using Evtero.Exceptions;
using Evtero.Utils;


namespace Evtero.Internal.OpenGL
{
    public class ShaderSourceProvider
    {
        private const string DefineString = "#define ";
        private readonly IStreamNameSource _streamSource;
        /// <summary>
        /// The first builder holds the define block, built once per call; the second assembles each
        /// full source from a copy of that block.
        /// </summary>
        private readonly StringBuilder _stringBuilder = new StringBuilder(1024);
        private readonly StringBuilder _stringBuilder2 = new StringBuilder(1024);

        public ShaderSourceProvider(IStreamNameSource streamSource)
        {
            _streamSource = streamSource;
        }


        public ShaderSources GetShaderSources(string vertexSourceName, string fragmentSourceName, IReadOnlyList<string> capsList)
        {
            _stringBuilder.Clear();
            _stringBuilder2.Clear();

            // Example: caps "SPECULAR" and "FACE" give a "#define SPECULAR" line and a "#define
            // FACE" line, each ended by Environment.NewLine, ahead of the file text; an empty list
            // adds nothing.
            for (int i = 0; i < capsList.Count; i++)
            {
                _stringBuilder.Append(DefineString);
                _stringBuilder.AppendLine(capsList[i]);
            }

            _stringBuilder2.Append(_stringBuilder);
            // Both builders are instance fields, so calls on one provider must not overlap.
            var vertexShaderSource = _stringBuilder2.Append(ReadShaderSourceFromFile(vertexSourceName)).ToString();
            _stringBuilder2.Clear();
            _stringBuilder2.Append(_stringBuilder);
            var fragmentShaderSource = _stringBuilder2.Append(ReadShaderSourceFromFile(fragmentSourceName)).ToString();
            return new ShaderSources {VertexShaderSource = vertexShaderSource, FragmentShaderSource = fragmentShaderSource};
        }

        /// <summary>
        /// Throws EvteroOperationFailedException when the stream source returns null for the
        /// name.
        /// </summary>
        private string ReadShaderSourceFromFile(string fileName)
        {
            // The stream and the reader are both disposed, also when the read throws.
            using (Stream stream = _streamSource.OpenStream(fileName))
            {
                if (stream == null)
                {
                    throw new EvteroOperationFailedException("Embedded resource " + fileName + " not found");
                }
                using (StreamReader streamReader = new StreamReader(stream))
                {
                    return streamReader.ReadToEnd();
                }
            }
        }
    }
}

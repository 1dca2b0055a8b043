/*
 * Abstract gateway to a native XML parser. Xml and XmlNode make every native call through the
 * static Instance, so a concrete subclass must be assigned to it before any document is loaded or
 * any node is created.
 */
namespace Evtero.Xml
{
    public abstract class EzXmlNative
    {
        /// <summary>
        /// Null until assigned; any XML call made before then fails with a NullReferenceException.
        /// </summary>
        internal static EzXmlNative Instance;

        public abstract unsafe EzxmlNode* EzxmlParseStr(byte* s, uint len);

        public abstract unsafe void EzxmlFree(EzxmlNode* xml);

        public abstract unsafe EzxmlNode* EzxmlChild(EzxmlNode* xml, string name);

        public abstract unsafe EzxmlNode* EzxmlNew(byte[] name);

        public abstract unsafe System.IntPtr EzxmlAttr(EzxmlNode* xml, string attr);

        public abstract unsafe EzxmlNode* EzxmlCut(EzxmlNode* xml);

        public abstract unsafe EzxmlNode* EzxmlInsert(EzxmlNode* xml, EzxmlNode* dest, uint off);

        public abstract unsafe EzxmlNode* EzxmlSetAttr(EzxmlNode* xml, byte[] name, byte[] value);
    }
}

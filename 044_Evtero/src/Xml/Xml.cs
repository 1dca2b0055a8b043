/*
 * Loads an XML document by copying a whole stream into an unmanaged buffer, having the native
 * parser build a node tree from those bytes, and exposing the tree's root as Root. Dispose always
 * frees the buffer, but frees the native tree only when it is called with disposing set to true.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using Evtero.Utils;

namespace Evtero.Xml
{
  public unsafe class Xml : Disposable
  {
    public readonly XmlNode Root;

    private readonly EzxmlNode* _nativeNode;
    private readonly IntPtr _pointer;
     
    protected Xml(IntPtr pointer, int size)
    {
      _pointer = pointer;
      _nativeNode = EzXmlNative.Instance.EzxmlParseStr((byte*) _pointer, (uint) size);
      Root = new XmlNode(_nativeNode);
    }

    public static Xml Load(Stream stream)
    {
      var size = (int) stream.Length;
      var buff = Marshal.AllocHGlobal(size);
      stream.Read(buff, size, 0, size);
      return new Xml(buff, size);
    }

    protected override void Dispose(bool disposing)
    {		
      Marshal.FreeHGlobal(_pointer);
      if (disposing)
      {		  
        EzXmlNative.Instance.EzxmlFree(_nativeNode);
      } 
    }
  }
}

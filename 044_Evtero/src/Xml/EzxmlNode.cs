using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Evtero.Xml
{
  public unsafe struct EzxmlNode
  {
    public char* name; // element name
    public byte** attr; // tag attributes { name, normalized value, ... }
    public char* txt; // tag inner text
    public uint off; // tag offset from start of root tag
    public EzxmlNode* next, sibling, ordered, child, parent; // next tag, next sibling tag, next tag ignore close, child tag, parent tag
    public short flags;

    public IDictionary<string, string> Attributes
    {
      get
      {
        var result = new Dictionary<string, string>();
        var index = 0;
        while (attr[index] != null)
        {
          var key = Marshal.PtrToStringAnsi((System.IntPtr) attr[index++]);
          var value = Marshal.PtrToStringAnsi((System.IntPtr) attr[index++]); 
          result[key] = value;
        }
        return result;
      }
    }
  }
}

using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace Evtero.Xml
{
  /// <summary>
  /// Wraps a pointer to a native node without owning it, so nothing here frees a node. Queries walk
  /// the child, ordered and next links directly. Lookups by name, inserts, attribute writes and
  /// removals go through EzXmlNative.Instance, so they change the shared native tree that other
  /// wrappers over the same nodes also see.
  /// </summary>
  public unsafe class XmlNode
  {
    private readonly EzxmlNode* _node;

    internal XmlNode(EzxmlNode* node)
    {
      _node = node;
    }

    public XmlNode(string name)
    {
      // Builds a new, detached native node whose name is passed as a NUL-terminated UTF-8 byte
      // array.
      _node = EzXmlNative.Instance.EzxmlNew(ConvertStringToByte(name));
    }

    public string Name
    {
      get
      {
        return _node->name == null ? null : Marshal.PtrToStringAnsi((System.IntPtr) _node->name);
      }
    }

    public string Text
    {
      get
      {
        return Marshal.PtrToStringAnsi((System.IntPtr)_node->txt);
      }
    }

    public string Attribute(string name)
    {
      return Marshal.PtrToStringAnsi(EzXmlNative.Instance.EzxmlAttr(_node, name));
    }

    /// <summary>
    /// Returns matching nodes at every depth below this one, but never this node itself, in
    /// depth-first pre-order: each child is checked before its own children.
    /// </summary>
    public IEnumerable<XmlNode> Descendants(string name)
    {
      var result = new List<XmlNode>();
      for (var child = _node->child; child != null; child = child->ordered)
      {
        FillDescendantsInternal(child, result, name);
      }
      return result;
    }
    
    private static void FillDescendantsInternal(EzxmlNode* node, List<XmlNode> result, string name)
    {
      var xmlNode = new XmlNode(node);
      if (xmlNode.Name == name)
      {
        result.Add(xmlNode);
      }

      for (var child = node->child; child != null; child = child->ordered)
      {
        FillDescendantsInternal(child, result, name);
      }
    }

    public IEnumerable<XmlNode> Elements()
    {
      var result = new List<XmlNode>();
      for (var child = _node->child; child != null;child = child->ordered)
      {
        result.Add(new XmlNode(child));
      }
      return result;
    }

    /// <summary>
    /// Unlike Elements(), this starts at the first child with the given name and follows next links
    /// from there instead of ordered links.
    /// </summary>
    public IEnumerable<XmlNode> Elements(string name)
    {
      var result = new List<XmlNode>();
      for (var child = EzXmlNative.Instance.EzxmlChild(_node, name); child != null;child = child->next)
      {
        result.Add(new XmlNode(child));
      }
      return result;
    } 

    public XmlNode Element(string name)
    {
      var node = EzXmlNative.Instance.EzxmlChild(_node, name);
      return node != null ? new XmlNode(node) : null;
    }

    /// <summary>
    /// The native insert takes a byte offset, not an index, so the offset of the child just before
    /// the target slot is used. With child offsets 5, 12 and 20 and position 2, the loop ends with
    /// off 12. Position 0, or a node with no children, gives 0. The default uint.MaxValue is
    /// clamped to the child count, which gives the last child's offset.
    /// </summary>
    public void InsertChild(XmlNode node, uint position = uint.MaxValue)
    {
      uint off = 0;
      var children = Elements().ToList();

      if (position > children.Count)
      {
        position = (uint)children.Count;
      }

      for (var i = 0; i < position; ++i)
      {
        off = children[i]._node->off;
      }

      EzXmlNative.Instance.EzxmlInsert(node._node, _node, off);
    }

    public void AddAtrribute(string name, string value)
    {
      EzXmlNative.Instance.EzxmlSetAttr(_node, ConvertStringToByte(name), ConvertStringToByte(value));
    }

    /// <summary>
    /// Finds the first child with the node's name, then walks next links comparing pointers, so
    /// only that exact node is cut. If nothing matches, the tree is left unchanged.
    /// </summary>
    public void Remove(XmlNode node)
    {
      var child = EzXmlNative.Instance.EzxmlChild(_node, node.Name);
      while (child != null && child != node._node)
      {
        child = child->next;
      }
      if (child != null)
      {
        EzXmlNative.Instance.EzxmlCut(child);
      }
    }
    public void Remove(string nodeName)
    {
      // Only the first child with this name is cut; later ones stay in place.
      var child = EzXmlNative.Instance.EzxmlChild(_node, nodeName);
      if (child != null)
      {
        EzXmlNative.Instance.EzxmlCut(child);
      }
    }

    private byte[] ConvertStringToByte(string data)
    {
      // A C string: the library reads up to its terminator.
      return System.Text.Encoding.UTF8.GetBytes(data + "\0");
    }
  }
}

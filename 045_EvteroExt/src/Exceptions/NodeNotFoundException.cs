/*
 * Exception type whose only constructor passes its message to the base Exception.
 */
using System;

namespace Evtero.Ext.Exceptions
{
   public class NodeNotFoundException : Exception
   {
      public NodeNotFoundException(string message)
         :base(message)
      {
      }
   }
}

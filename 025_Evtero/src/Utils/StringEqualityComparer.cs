/*
 * Compares strings ordinally through instance methods of the first argument, so neither x nor the
 * hashed obj may be null.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;

namespace Evtero.Utils
{
    public class StringEqualityComparer : IEqualityComparer<string>
    {
        public bool Equals(string x, string y)
        {
            return x.Equals(y);
        }

        public int GetHashCode(string obj)
        {
            return obj.GetHashCode();
        }
    }
}

/*
 * Addresses a cell by row and column, optionally tied to an IDataModel. Equality, hashing and the
 * ==/!= operators compare only Row and Column and ignore Model. IsValid also needs a model, so
 * Invalid and Zero, built without one, are both invalid.
 */
using System;
using Evtero.MVC;

namespace Evtero.MVC {

    public struct Index : IEquatable<Index> {

        public static readonly Index Invalid = new Index(-1, -1);

        public static readonly Index Zero = new Index(0, 0);

        public readonly int Row;
        public readonly int Column;
        public readonly IDataModel Model;

        public Index(IDataModel model, int row, int column) {
            Model = model; Row = row; Column = column;
        }

        public Index(int row, int column) {
            Model = null; Row = row; Column = column;
        }

        public override bool Equals(object obj) { return obj is Index && Equals((Index) obj); }

        /// <summary>
        /// Transposed cells collide: (1,2) and (2,1) both hash to 3.
        /// </summary>
        public override int GetHashCode() { return Row ^ Column; }

        public bool Equals(Index other) { return (Row == other.Row) && (Column == other.Column); }

        public static bool Equals(Index i1, Index i2) { return (i1.Row == i2.Row) && (i1.Column == i2.Column); }

        public bool IsValid { get { return Column >= 0 && Row >= 0 && Model != null; } }

        /// <summary>
        /// Orders by squared distance from the origin, not by row then column: (R1,C2) and (R2,C1)
        /// both give 5, so neither is greater, yet they are not equal under ==.
        /// </summary>
        public static bool operator >(Index i1, Index i2) { return i1.Column * i1.Column + i1.Row * i1.Row > i2.Column * i2.Column + i2.Row * i2.Row; }
        public static bool operator <(Index i1, Index i2) { return i1.Column * i1.Column + i1.Row * i1.Row < i2.Column * i2.Column + i2.Row * i2.Row; }

        public static bool operator >=(Index i1, Index i2) { return i1.Column * i1.Column + i1.Row * i1.Row >= i2.Column * i2.Column + i2.Row * i2.Row; }
        public static bool operator <=(Index i1, Index i2) { return i1.Column * i1.Column + i1.Row * i1.Row <= i2.Column * i2.Column + i2.Row * i2.Row; }

        public static bool operator ==(Index i1, Index i2) { return Equals(i1, i2); }

        public static bool operator !=(Index i1, Index i2) { return !Equals(i1, i2); }

        public override string ToString() { return string.Format("Index (R: {0}, C: {1})", Row, Column); }
    }
}

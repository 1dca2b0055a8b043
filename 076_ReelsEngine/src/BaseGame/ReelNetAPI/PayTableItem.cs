/*
 * The read-only properties are set once by the constructor. Prizes holds the caller's list itself,
 * so later edits to that list show here.
 */
using System.Collections.Generic;

namespace ReelsEngine.BaseGame.ReelNetAPI
{
    public class PayTableItem
    {
        public PayTableItem(int id, string name, IList<int> prizes)
        {
            Id = id;
            Name = name;
            Prizes = prizes;
        }

        public int Id { get; }

        public string Name { get; }

        public IList<int> Prizes { get; }
    }
}

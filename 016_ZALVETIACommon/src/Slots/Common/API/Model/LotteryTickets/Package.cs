namespace Slots.Common.API.Model.LotteryTickets
{
    /// <summary>
    /// A package of lottery tickets a reward gives: how many tickets, and what they are worth together.
    /// </summary>
    public class Package
    {
        public long PackageTypeId { get; set; }

        public int TotalQuantity { get; set; }

        public double TotalValue { get; set; }
    }

    /// <summary>
    /// The tickets a reward's option came out with, as the server sends them.
    /// </summary>
    public class TicketOptionResult
    {
        public long PackageTypeId { get; set; }

        public int Quantity { get; set; }

        public double Value { get; set; }

        public Package ToPackage()
        {
            return new Package { PackageTypeId = PackageTypeId, TotalQuantity = Quantity, TotalValue = Value };
        }
    }
}

namespace ZALVETIA.Machines.Shared.Maas.Api.Dto
{
    /// <summary>
    /// A bet's value and its mode (a regular or a typed bet).
    /// </summary>
    public class TypedBetDto
    {
        public long Value { get; set; }

        public string Mode { get; set; }
    }
}

namespace ZALVETIA.Machines.Slot.Slot.Slot455.Api.Dto.ReSpin
{
    /// <summary>
    /// The value a scatter icon carries: its kind (a scatter type's name), the value and its position
    /// on the field ("row_column").
    /// </summary>
    public class Slot455IconValueDto
    {
        public string Type { get; set; }

        public int Value { get; set; }

        public string Position { get; set; }
    }
}

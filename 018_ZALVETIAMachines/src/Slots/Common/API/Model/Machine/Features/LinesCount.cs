namespace Slots.Common.API.Model.Machine.Features
{
    /// <summary>
    /// The start answer's count of win lines the machine plays.
    /// </summary>
    public class LinesCount
    {
        public int linesCount { get; set; }
    }
}

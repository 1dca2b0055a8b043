namespace ZALVETIA.Machines.Shared.Maas.Api.Dto.Progression
{
    /// <summary>
    /// A re-spin answer's progressions block. No file reads its fields, so none are kept.
    /// </summary>
    public class ProgressStateDto
    {
    }
}

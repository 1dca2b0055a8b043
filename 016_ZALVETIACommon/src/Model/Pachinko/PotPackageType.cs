namespace ZALVETIA.Common.Model.Pachinko
{
    /// <summary>
    /// The pot a tube holds; the pot control shows the state of the same name. The values are
    /// invented: no file names them.
    /// </summary>
    public enum PotPackageType
    {
        Small,
        Medium,
        Large
    }
}

namespace Evtero.Zip
{
  /// <summary>
  /// The system that made a zip entry: the high byte of its "version made by", numbered as the
  /// zip format numbers them.
  /// </summary>
  public enum HostSystem
  {
    MsDos = 0,
    Amiga = 1,
    OpenVms = 2,
    Unix = 3,
    VmCms = 4,
    AtariSt = 5,
    Os2Hpfs = 6,
    Macintosh = 7,
    ZSystem = 8,
    CpM = 9,
    WindowsNT = 10,
    Mvs = 11,
    Vse = 12,
    AcornRisc = 13,
    VFat = 14,
    AlternateMvs = 15,
    BeOS = 16,
    Tandem = 17,
    Os400 = 18,
    OsX = 19
  }
}

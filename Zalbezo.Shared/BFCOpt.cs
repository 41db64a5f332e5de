namespace Zalbezo.Shared;

/// <summary>Options of a client account (claim "sop", hex): bits 0-3 usm, bit 4 ucac, bits 8-23 mri.</summary>
public class BFCOpt
{
    public int mri { get; set; }
}

public class BFCSOpt : BFCOpt
{
    public enum UsM { UsmNone = 0, UsmBasic = 1, UsmRennorelBasic = 2 }
    public UsM usm { get; set; }
    public bool ucac { get; set; }
    public BFCSOpt() { }
    public BFCSOpt(long sop)
    {
        usm = (UsM)(sop & 0xF);
        ucac = (sop & 0x10) != 0;
        mri = (int)((sop >> 8) & 0xFFFF);
    }
}

using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace Zalbezo.Shared.BKat;

/// <summary>Contact type, bit flags: customer (K-n), private contact (P-n), staff (M-n).</summary>
[Flags]
public enum BFCType
{
    Customer = 1,
    Private = 2,
    Employee = 4
}

/// <summary>Contact: K-n customer, P-n private contact, M-n staff; new ones start with N.</summary>
public class BFCont
{
    public string Id { get; set; }
    public BFCType tp { get; set; }
    public string? nsrt { get; set; }
    [Required]
    public string Name { get; set; }
    public string? VName { get; set; }
    [JsonIgnore]
    public string? LastName { get => Name; set => Name = value; }
    [JsonIgnore]
    public string? FirstName { get => VName; set => VName = value; }
    public string? Corp { get; set; }
    public bool? IsCorp { get; set; }
    public int? mak { get; set; }
    public List<BFCAPers>? asp { get; set; }
    public string? Anr { get; set; }
    public string? AMail { get; set; }
    public string? ATel { get; set; }
    public string? Mail { get; set; }
    public string? StrNr { get; set; }
    public string? Plz { get; set; }
    public string? Ort { get; set; }
    public string? STel { get; set; }
    public string? PTel { get; set; }
    public string? PRtel { get; set; }
    public string? Uid { get; set; }
    public string? RAdr { get; set; }
}

/// <summary>Contact person of a contact; id is the row number in the edit form.</summary>
public class BFCAPers
{
    [JsonPropertyName("ix")]
    public int id { get; set; }
    public string? Id { get; set; }
    public string? sid { get; set; }
    public long? pct { get; set; }
}

/// <summary>Object (site) of a customer: id "O..", kid the customer number without "K-".</summary>
public class BFObj
{
    public string id { get; set; }
    public string? kid { get; set; }
    public int itp { get; set; }
    public DateTime? mdt { get; set; }
    public string? mus { get; set; }
    public string? onm { get; set; }
    [Required]
    public string str { get; set; }
    public string? ort { get; set; }
    public string? plz { get; set; }
    public string? snr { get; set; }
    public string? snrt { get; set; }
}

public class BFObjType { public int itp { get; set; } public string? tnm { get; set; } }

public class BFNote
{
    public string Nid { get; set; }
    public string? jid { get; set; }
    public int? clc { get; set; }
    public DateTime? dtDone { get; set; }
    public DateTime? mdt { get; set; }
    public string? txt { get; set; }
}

/// <summary>Municipality; kgm holds its cadastral districts.</summary>
public class Gmd
{
    public string gnm { get; set; }
    public string plz { get; set; }
    public List<Kg>? kgm { get; set; }
    public class Kg
    {
        public string knm { get; set; }
        public string nkg { get; set; }
    }
}

public enum BFTLScope { Current = 0, Ohne = Current, Quarter = 1, Year = 2, All = 3 }

public enum EvPrio { low = 1, med = 2, high = 3, allday = 8 }

/// <summary>Calendar item: pri bits 0-2 priority, 8 all-day; ctp bits 0-3 type, 4+ icon; minf[1] base64 of DateTime.ToBinary.</summary>
public class BFTLnItem
{
    public string Id { get; set; }
    public string? ctid { get; set; }
    public short ctp { get; set; }
    public short pri { get; set; }
    public DateTime? start { get; set; }
    public DateTime? end { get; set; }
    public string? group { get; set; }
    [Required]
    public string stxt { get; set; } = "";
    public string? exTxt { get; set; }
    public string[]? minf { get; set; }
}

public interface IBFTLnDrop { }

/// <summary>User group of the calendar: "G.." ids, members in usr, colour slot gColC.</summary>
public class BFUGroup
{
    public string id { get; set; }
    public string nsrt { get; set; }
    [Required]
    public string gname { get; set; }
    public string? gtxt { get; set; }
    public bool gact { get; set; }
    public List<string>? usr { get; set; }
    public string? usrOwn { get; set; }
    public byte gColC { get; set; }
}

/// <summary>Species category, the high byte of BFArt.apr; Unknown = whole catalogue.</summary>
public enum SPKat { Unknown = 0, Follaceous = 1, Flora = Follaceous, IndEx = 2, Rare = 4, Exotic = 8 }

public class BFArt
{
    public string sid { get; set; }
    public short? apr { get; set; }
    public string? GNm { get; set; }
    public string? Gatt { get; set; }
    public string? Art { get; set; }
    public string? So { get; set; }
    public int? wlfk { get; set; }
    public int? bf { get; set; }
}

public class BFCtv
{
    public string sid { get; set; }
    public string aid { get; set; }
    public string? gnm { get; set; }
}

public class BFBFam
{
    public int fid { get; set; }
    public bool? bkf { get; set; }
}

/// <summary>Measures catalogue: mtp bits 10+ group, low 10 bits kind.</summary>
public class MSKat
{
    public long mtp { get; set; }
    public string? scd { get; set; }
    public string? mnm { get; set; }
    public string? stx { get; set; }
}

public class MAKat { }

public class WebUser { }

public enum DispMode { SinglePane = 1 }

// Stand-in for the missing server: contacts, notes, objects, object types and municipalities (api/data).
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Zalbezo.Shared;
using Zalbezo.Shared.BKat;

namespace Zalbezo.Server;

[Authorize, Route("api/data")]
public class ContactsController : ControllerBase
{
    RealmData Db => RealmData.For(User);

    /// <summary>Contacts whose type is in the mask (0 = all).</summary>
    [HttpGet("GetBFCtAll{mask:int}")]
    public IList<BFCont> GetAll(int mask) { var d = Db; lock (d) return d.cts.live.Where(p => mask == 0 || ((int)p.tp & mask) != 0).ToList(); }

    /// <summary>X = deleted contacts, otherwise the old versions of that contact.</summary>
    [HttpGet("GetBFCtsAud{sid}")]
    public IList<BFCont> GetAud(string sid) { var d = Db; lock (d) return sid == "X" ? d.cts.arch.ToList() : d.cts.Versions(sid); }

    [HttpGet("RestoreBFCt{id}")]
    public ActionResult<IList<BFCont>> Restore(string id)
    {
        var d = Db;
        lock (d)
        {
            var c = d.cts.Restore(Kept<BFCont>.Base(id));
            return c == null ? NotFound() : new[] { c };
        }
    }

    /// <summary>New contacts ("N..") get K-, P- or M-&lt;n&gt; by their type.</summary>
    [HttpPost("UpdBFCts")]
    public IList<BFCont> Update([FromBody] IList<BFCont> ls)
    {
        var d = Db;
        lock (d)
            return ls.Select(c =>
            {
                var pf = c.tp == BFCType.Private ? "P-" : c.tp == BFCType.Employee ? "M-" : "K-";
                return d.cts.Save(c, () => d.cts.NewId(pf));
            }).ToList();
    }

    /// <summary>Deletes the contacts; answers the ids as "D&lt;letter&gt;&lt;n&gt;" (the cache reads "xK17" as "K-17"),
    /// or 409 with the DbErr number when a calendar item (CalendarLink) or an object still refers to one.</summary>
    [HttpDelete("DelBFCts")]
    public ActionResult<IList<string>> Delete([FromQuery] string[] c)
    {
        var d = Db;
        lock (d)
        {
            if (c.Any(id => d.cal.live.Any(p => p.ctid == id))) return Conflict(DbErr.CalendarLink);
            if (c.Any(id => id.StartsWith("K-") && d.objs.live.Any(p => p.kid == id[2..]))) return Conflict((DbErr)2);
            return c.Where(d.cts.Delete).Select(id => "D" + id.Replace("-", "")).ToList();
        }
    }

    /// <summary>Live notes of a contact or an object.</summary>
    [HttpGet("GetAllBfNotes{sid}")]
    public IList<BFNote> GetNotes(string sid) { var d = Db; lock (d) return d.nts.live.Where(p => p.jid == sid).ToList(); }

    /// <summary>New notes ("N..") get B&lt;n&gt;; "R&lt;Nid&gt;" restores that note with the content sent.</summary>
    [HttpPost("UpdNotes")]
    public IList<BFNote> UpdNotes([FromBody] IList<BFNote> ls)
    {
        var d = Db;
        lock (d)
            return ls.Select(n =>
            {
                if (n.Nid != null && n.Nid.StartsWith('R')) n.Nid = Kept<BFNote>.Base(n.Nid[1..]);
                n.mdt = DateTime.Now;
                return d.nts.Save(n, () => d.nts.NewId("B"));
            }).ToList();
    }

    /// <summary>X = all deleted notes; a note id gives its old versions; a contact or object id its deleted notes.</summary>
    [HttpGet("GetNoteAud{sid}")]
    public IList<BFNote> GetNoteAud(string sid)
    {
        var d = Db;
        lock (d)
        {
            if (sid == "X") return d.nts.arch.ToList();
            if (d.nts.live.Concat(d.nts.arch).Any(p => p.Nid == sid)) return d.nts.Versions(sid);
            return d.nts.arch.Where(p => p.jid == sid).ToList();
        }
    }

    [HttpDelete("DelNotes")]
    public IList<string> DelNotes([FromQuery] string[] s) { var d = Db; lock (d) return s.Where(d.nts.Delete).ToList(); }

    /// <summary>All objects, or those of the customers s (customer number without "K-", as kid holds it).</summary>
    [HttpGet("GetAllObjs")]
    public IList<BFObj> GetObjs([FromQuery] string[] s) { var d = Db; lock (d) return d.objs.live.Where(p => s.Length == 0 || s.Contains(p.kid)).ToList(); }

    /// <summary>New objects ("N..") get O&lt;n&gt;; "R&lt;n&gt;" restores object O&lt;n&gt; with the content sent.</summary>
    [HttpPost("UpdateObjs")]
    public IList<BFObj> UpdObjs([FromBody] IList<BFObj> ls)
    {
        var d = Db;
        lock (d)
            return ls.Select(o =>
            {
                if (o.id != null && o.id.StartsWith('R')) o.id = "O" + Kept<BFObj>.Base(o.id[1..]);
                o.mdt = DateTime.Now;
                o.mus = User.FindFirst("name")?.Value;
                return d.objs.Save(o, () => d.objs.NewId("O"));
            }).ToList();
    }

    [HttpDelete("DelObjs")]
    public IList<string> DelObjs([FromQuery] string[] s) { var d = Db; lock (d) return s.Where(d.objs.Delete).ToList(); }

    /// <summary>X = deleted objects; "K-n" = deleted objects of that customer; an object id = its old versions.</summary>
    [HttpGet("GetObjsAud{sid}")]
    public IList<BFObj> GetObjAud(string sid)
    {
        var d = Db;
        lock (d)
            return sid == "X" ? d.objs.arch.ToList()
                : sid.StartsWith("K-") ? d.objs.arch.Where(p => p.kid == sid[2..]).ToList()
                : d.objs.Versions(sid);
    }

    static readonly System.Text.Json.JsonElement objTypes = Seed.Load<System.Text.Json.JsonElement>("objtypes.json");
    static readonly IList<Gmd> gmd = Seed.Load<List<Gmd>>("gmd.json");

    [HttpGet("GetAllObjTypes")]
    public System.Text.Json.JsonElement GetObjTypes() => objTypes;

    /// <summary>Municipalities by postal code prefix (digits) or by a part of the name, as the client filters them.</summary>
    [HttpGet("GmdATByNm{tx}")]
    public IEnumerable<Gmd> GetGmd(string tx) => gmd.Where(p => char.IsDigit(tx[0]) ? p.plz.StartsWith(tx) : p.gnm.Contains(tx, StringComparison.CurrentCultureIgnoreCase));
}

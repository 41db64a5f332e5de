// Stand-in for the missing server: calendar items and user groups (api/data).
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Zalbezo.Shared.BKat;

namespace Zalbezo.Server;

[Authorize, Route("api/data")]
public class CalendarController : ControllerBase
{
    RealmData Db => RealmData.For(User);

    /// <summary>Items that start or end on or after the scope's first day (today, quarter start, year start; All = every item),
    /// so a wider scope gives a superset, as the client's cache expects.</summary>
    [HttpGet("GetCalData{scope:int}")]
    public IList<BFTLnItem> GetCal(BFTLScope scope)
    {
        var t = DateTime.Today;
        DateTime? from = scope switch
        {
            BFTLScope.Current => t,
            BFTLScope.Quarter => new DateTime(t.Year, (t.Month - 1) / 3 * 3 + 1, 1),
            BFTLScope.Year => new DateTime(t.Year, 1, 1),
            _ => null
        };
        var d = Db;
        lock (d) return d.cal.live.Where(p => from == null || p.start >= from || p.end >= from).ToList();
    }

    /// <summary>X = deleted items, otherwise the old versions of that item (minf[1] = when).</summary>
    [HttpGet("GetCalAud{id}")]
    public IList<BFTLnItem> GetAud(string id) { var d = Db; lock (d) return id == "X" ? d.cal.arch.ToList() : d.cal.Versions(id); }

    /// <summary>New items ("N..") get E&lt;n&gt;; the id of a deleted item restores it.</summary>
    [HttpPost("UpdateCal")]
    public IList<BFTLnItem> Update([FromBody] IList<BFTLnItem> ls)
    {
        var d = Db;
        lock (d)
            return ls.Select(i =>
            {
                i.minf = RealmData.Minf(User.FindFirst("name")?.Value ?? "", DateTime.Now);
                return d.cal.Save(i, () => d.cal.NewId("E"));
            }).ToList();
    }

    [HttpDelete("RemoveCal")]
    public IList<string> Remove([FromBody] IList<BFTLnItem> ls) { var d = Db; lock (d) return ls.Select(p => p.Id).Where(d.cal.Delete).ToList(); }

    [HttpGet("GetBFUGroups")]
    public IList<BFUGroup> GetGroups() { var d = Db; lock (d) return d.grp.ToList(); }
}

// Stand-in for the missing server's database: contacts, objects, notes, calendar and groups in memory, with archive and old versions.
using System.Security.Claims;
using System.Text.Json;
using Zalbezo.Shared.BKat;

namespace Zalbezo.Server;

/// <summary>Live rows, deleted rows (arch) and old versions (hist, under the row's own id) of one kind.</summary>
public class Kept<T> where T : class
{
    public List<T> live { get; set; } = new();
    public List<T> arch { get; set; } = new();
    public List<T> hist { get; set; } = new();
    internal Func<T, string> Id = null!;
    internal Action<T, string> SetId = null!;

    public static T Copy(T t) => JsonSerializer.Deserialize<T>(JsonSerializer.Serialize(t, Seed.Json), Seed.Json)!;
    public T? Live(string id) => live.FirstOrDefault(p => Id(p) == id);

    /// <summary>The next free number after prefix pf over every id ever used.</summary>
    public string NewId(string pf) => pf + (live.Concat(arch).Concat(hist).Select(p => Id(p))
        .Where(i => i.StartsWith(pf) && int.TryParse(i[pf.Length..], out _)).Select(i => int.Parse(i[pf.Length..])).DefaultIfEmpty(0).Max() + 1);

    /// <summary>Insert (id null or "N.."), update (old version kept) or restore from the archive (id of an archived row).</summary>
    public T Save(T t, Func<string> newId)
    {
        var id = Id(t);
        if (string.IsNullOrEmpty(id) || id.StartsWith('N')) SetId(t, newId());
        else
        {
            var o = Live(id) ?? arch.FirstOrDefault(p => Id(p) == id);
            if (o != null) { live.Remove(o); arch.Remove(o); hist.Add(o); }
        }
        live.Add(t);
        return t;
    }

    public bool Delete(string id)
    {
        var o = Live(id);
        if (o == null) return false;
        live.Remove(o);
        arch.Add(o);
        return true;
    }

    public T? Restore(string id)
    {
        var o = arch.FirstOrDefault(p => Id(p) == id);
        if (o == null) return null;
        arch.Remove(o);
        live.Add(o);
        return o;
    }

    /// <summary>Old versions of a row, each with its own id "&lt;id&gt;.&lt;n&gt;" so one can be picked.</summary>
    public List<T> Versions(string id) => hist.Where(p => Id(p) == id).Select((p, i) => { var c = Copy(p); SetId(c, id + "." + (i + 1)); return c; }).ToList();

    /// <summary>The row id behind a version id ("K-2.1" -> "K-2").</summary>
    public static string Base(string id) => id.Split('.')[0];

    internal Kept<T> With(Func<T, string> id, Action<T, string> set) { Id = id; SetId = set; return this; }
}

/// <summary>The data one sign-in sees: company roles ('C..') share one set, every other account has its own.</summary>
public class RealmData
{
    public Kept<BFCont> cts { get; set; } = new();
    public Kept<BFObj> objs { get; set; } = new();
    public Kept<BFNote> nts { get; set; } = new();
    public Kept<BFTLnItem> cal { get; set; } = new();
    public List<BFUGroup> grp { get; set; } = new();

    RealmData Init()
    {
        cts.With(p => p.Id, (p, v) => p.Id = v);
        objs.With(p => p.id, (p, v) => p.id = v);
        nts.With(p => p.Nid, (p, v) => p.Nid = v);
        cal.With(p => p.Id, (p, v) => p.Id = v);
        return this;
    }

    /// <summary>minf[0] = who changed it, minf[1] = base64 of DateTime.ToBinary of when.</summary>
    public static string[] Minf(string who, DateTime when) => new[] { who, Convert.ToBase64String(BitConverter.GetBytes(when.ToBinary())) };

    static readonly Dictionary<string, RealmData> realms = new();

    /// <summary>Drops all data; the next request seeds it anew (each start of the stand-in).</summary>
    public static void Reset() { lock (realms) realms.Clear(); }

    public static RealmData For(ClaimsPrincipal u)
    {
        var role = u.FindFirst("role")?.Value ?? "";
        var key = role.StartsWith('C') ? "C" : "u:" + u.FindFirst("sub")?.Value;
        lock (realms)
        {
            if (realms.Count == 0) Load();
            if (!realms.TryGetValue(key, out var r)) realms[key] = r = new RealmData().Init();
            return r;
        }
    }

    /// <summary>data/contacts.json (cts, objs, nts) and data/calendar.json (items placed relative to today, groups), keyed by realm.</summary>
    static void Load()
    {
        foreach (var s in Seed.Load<Dictionary<string, RealmData>>("contacts.json")) realms[s.Key] = s.Value.Init();
        foreach (var s in Seed.Load<Dictionary<string, CalSeed>>("calendar.json"))
        {
            if (!realms.TryGetValue(s.Key, out var r)) realms[s.Key] = r = new RealmData().Init();
            r.cal.live = s.Value.live.Select(p => p.Item()).ToList();
            r.cal.arch = s.Value.arch.Select(p => p.Item()).ToList();
            r.cal.hist = s.Value.hist.Select(p => p.Item()).ToList();
            r.grp = s.Value.grp;
        }
    }

    class CalSeed
    {
        public List<CalItem> live { get; set; } = new();
        public List<CalItem> arch { get; set; } = new();
        public List<CalItem> hist { get; set; } = new();
        public List<BFUGroup> grp { get; set; } = new();
    }

    /// <summary>A seeded item: start = anchor (t today, q quarter start, y year start) + d days + h hours; len hours (0 = a point); by/ago = changed by whom, days ago.</summary>
    class CalItem : BFTLnItem
    {
        public string at { get; set; } = "t";
        public int d { get; set; }
        public double h { get; set; }
        public double len { get; set; }
        public string by { get; set; } = "";
        public int ago { get; set; }

        public BFTLnItem Item()
        {
            var t = DateTime.Today;
            var a = at == "y" ? new DateTime(t.Year, 1, 1) : at == "q" ? new DateTime(t.Year, (t.Month - 1) / 3 * 3 + 1, 1) : t;
            var i = Kept<BFTLnItem>.Copy(this);
            i.start = DateTime.SpecifyKind(a.AddDays(d).AddHours(h), DateTimeKind.Unspecified);
            i.end = len > 0 ? i.start.Value.AddHours(len) : null;
            i.minf = Minf(by, DateTime.Now.AddDays(-ago));
            return i;
        }
    }
}

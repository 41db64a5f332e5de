// Stand-in for the missing server: the account's areas and trees, a cadastre at a point and the area export (api/data).
using System.Globalization;
using System.Text;
using System.Text.Json;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Zalbezo.Shared.BKat;
using Zalbezo.Shared.Gis;

namespace Zalbezo.Server;

/// <summary>data/map.json: areas and trees per account (sub), municipalities for the cadastre.</summary>
public class MapSeed
{
    public Dictionary<string, List<FlaeGCl.Feature>> areas { get; set; } = new();
    public Dictionary<string, List<TreeGCl.Feature>> trees { get; set; } = new();
    public List<Gmd> gmd { get; set; } = new();
}

/// <summary>In memory: id -> (owner, feature). Lock Areas for both.</summary>
public static class MapStore
{
    public static readonly Dictionary<string, (string sub, FlaeGCl.Feature ft)> Areas = new();
    public static readonly Dictionary<string, (string sub, TreeGCl.Feature ft)> Trees = new();
    public static List<Gmd> Gmds = new();
    public static int LastFl;

    /// <summary>Seeds the store anew (each start of the stand-in).</summary>
    public static void Reset()
    {
        Areas.Clear(); Trees.Clear();
        var s = Seed.Load<MapSeed>("map.json");
        foreach (var (sub, l) in s.areas) foreach (var f in l) Areas[f.id] = (sub, f);
        foreach (var (sub, l) in s.trees) foreach (var f in l) Trees[f.id] = (sub, f);
        LastFl = Areas.Keys.Max(k => int.Parse(k[2..]));
        Gmds = s.gmd;
    }
}

/// <summary>Cadastre stand-in: a grid of parcels, so the parcel found at a point contains it.</summary>
public static class Cadastre
{
    const double W = 120, H = 80, R = 6378137;

    static int Hash(long i, long j) => (int)((i * 73856093 ^ j * 19349663) & 0x7fffffff);
    static double[] Node(long i, long j) => [i * W, j * H];

    public static FlaeGCl.Feature At(double x, double y)
    {
        long i = (long)Math.Floor(x / W), j = (long)Math.Floor(y / H);
        double[][] ring = [Node(i, j), Node(i + 1, j), Node(i + 1, j + 1), Node(i, j + 1), Node(i, j)];
        var g = MapStore.Gmds[Hash(i / 25, j / 25) % MapStore.Gmds.Count];
        var kg = g.kgm![Hash(i / 10, j / 10) % g.kgm.Count];
        string paz = (Hash(i, j) % 1400 + 1) + (Hash(j, i) % 3 == 0 ? "/" + (Hash(j, i) % 9 + 1) : "");
        var gi = new Gmd { gnm = g.gnm, plz = g.plz, kgm = [kg] };
        return new FlaeGCl.Feature
        {
            id = $"BEV-{kg.nkg}-{paz.Replace('/', '.')}", type = "Feature",
            properties = new() { fsz = Area(ring), fnm = "Gst. " + paz, paz = paz, kg = kg.knm, sbd = [JsonSerializer.Serialize(gi)] },
            geometry = new() { type = "Polygon", coordinates = [ring], crs = new() { type = "name", properties = new() { name = "EPSG:3857" } } }
        };
    }

    /// <summary>Ground area in m² of a ring in EPSG:3857 (scale 1/cos(lat) at its mean latitude).</summary>
    public static double Area(double[][] r)
    {
        double a = 0;
        for (int k = 0; k + 1 < r.Length; k++) a += r[k][0] * r[k + 1][1] - r[k + 1][0] * r[k][1];
        double lat = 2 * Math.Atan(Math.Exp(r.Average(p => p[1]) / R)) - Math.PI / 2;
        return Math.Round(Math.Abs(a) / 2 * Math.Pow(Math.Cos(lat), 2));
    }
}

[ApiController, Authorize, Route("api/data")]
public class MapController : ControllerBase
{
    string Sub => User.FindFirst("sub")!.Value;

    [HttpGet("GetBFlAll")]
    public FlaeGCl GetBFlAll()
    {
        lock (MapStore.Areas)
            return new() { type = "FeatureCollection", features = MapStore.Areas.Values.Where(p => p.sub == Sub).Select(p => p.ft).ToList() };
    }

    [HttpGet("GetTrGC")]
    public TreeGCl GetTrGC()
    {
        lock (MapStore.Areas)
            return new() { type = "FeatureCollection", features = MapStore.Trees.Values.Where(p => p.sub == Sub).Select(p => p.ft).ToList() };
    }

    /// <summary>px/py as float.ToString(): an exponent's '+' arrives unescaped, so as a space.</summary>
    [HttpGet("GetBEVFlaeByPt")]
    public FlaeGCl GetBEVFlaeByPt(string px, string py) => new() { type = "FeatureCollection", features = [Cadastre.At(Num(px), Num(py))] };

    static double Num(string s) => double.Parse(s.Replace(' ', '+'), NumberStyles.Float, CultureInfo.InvariantCulture);

    /// <summary>Saves one area: a known id of the account is updated, any other gets a new "F-n" and the parcel data at its vertices' mean.</summary>
    [HttpPost("UpdFlGC")]
    public ActionResult<FlaeGCl> UpdFlGC(FlaeGCl gc)
    {
        var ft = gc.features?.FirstOrDefault();
        if (ft?.geometry?.coordinates is not { Length: > 0 }) return BadRequest();
        ft.properties ??= new();
        lock (MapStore.Areas)
        {
            FlaeGCl.Properties o;
            if (ft.id != null && MapStore.Areas.TryGetValue(ft.id, out var old))
            {
                if (old.sub != Sub) return Forbid();
                o = old.ft.properties;
            }
            else
            {
                var r = ft.geometry.coordinates[0];
                o = Cadastre.At(r.Average(p => p[0]), r.Average(p => p[1])).properties;
                ft.id = "F-" + ++MapStore.LastFl;
            }
            ft.properties.fnm ??= o?.fnm; ft.properties.paz ??= o?.paz; ft.properties.kg ??= o?.kg;
            ft.properties.fsz ??= Cadastre.Area(ft.geometry.coordinates[0]);
            MapStore.Areas[ft.id] = (Sub, ft);
        }
        return new FlaeGCl { type = "FeatureCollection", features = [ft] };
    }

    /// <summary>Saves one tree under the id the client made ("T&lt;area number&gt;-&lt;hex&gt;").</summary>
    [HttpPost("UpdTrGC")]
    public ActionResult<TreeGCl> UpdTrGC(TreeGCl cl)
    {
        var ft = cl.features?.FirstOrDefault();
        if (ft?.id == null || !ft.id.StartsWith('T') || ft.geometry?.coordinates is not { Length: 2 }) return BadRequest();
        lock (MapStore.Areas)
        {
            if (MapStore.Trees.TryGetValue(ft.id, out var old) && old.sub != Sub) return Forbid();
            MapStore.Trees[ft.id] = (Sub, ft);
        }
        return new TreeGCl { type = "FeatureCollection", features = [ft] };
    }

    /// <summary>The stored area's outline: o=1 SVG, o&lt;5 PDF, otherwise DXF.</summary>
    [HttpGet("GetExpFl")]
    public IActionResult GetExpFl(string s, int o)
    {
        double[][] r;
        lock (MapStore.Areas)
        {
            if (!MapStore.Areas.TryGetValue(s, out var a) || a.sub != Sub) return NotFound();
            r = a.ft.geometry.coordinates[0];
        }
        return o == 1 ? File(Export.Svg(r), "image/svg+xml") : o < 5 ? File(Export.Pdf(r), "application/pdf") : File(Export.Dxf(r), "application/dxf");
    }
}

/// <summary>Outline files written by hand: SVG path, a one-page PDF drawing the polygon, an R12 ASCII DXF POLYLINE.</summary>
public static class Export
{
    static string F(double v) => v.ToString("0.##", CultureInfo.InvariantCulture);

    static (double x0, double y0, double w, double h) Box(double[][] r)
    {
        double x0 = r.Min(p => p[0]), y0 = r.Min(p => p[1]);
        return (x0, y0, Math.Max(r.Max(p => p[0]) - x0, 1), Math.Max(r.Max(p => p[1]) - y0, 1));
    }

    public static byte[] Svg(double[][] r)
    {
        var (x0, y0, w, h) = Box(r);
        string d = "M" + string.Join(" L", r.Select(p => F(p[0] - x0) + " " + F(y0 + h - p[1]))) + " Z";
        return Encoding.UTF8.GetBytes($"<svg xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"-5 -5 {F(w + 10)} {F(h + 10)}\"><path d=\"{d}\" fill=\"#9c9\" stroke=\"#263\" stroke-width=\"1\"/></svg>");
    }

    public static byte[] Pdf(double[][] r)
    {
        var (x0, y0, w, h) = Box(r);
        double k = Math.Min(515 / w, 762 / h);
        string path = string.Join(" ", r.Select((p, i) => F(40 + (p[0] - x0) * k) + " " + F(40 + (p[1] - y0) * k) + (i == 0 ? " m" : " l")));
        string cs = $"0.15 0.4 0.2 RG 0.6 0.8 0.6 rg 1 w {path} h B";
        string[] obj =
        [
            "<</Type/Catalog/Pages 2 0 R>>",
            "<</Type/Pages/Kids[3 0 R]/Count 1>>",
            "<</Type/Page/Parent 2 0 R/MediaBox[0 0 595 842]/Contents 4 0 R/Resources<<>>>>",
            $"<</Length {cs.Length}>>\nstream\n{cs}\nendstream"
        ];
        var sb = new StringBuilder("%PDF-1.4\n");
        var offs = new List<int>();
        for (int i = 0; i < obj.Length; i++) { offs.Add(sb.Length); sb.Append($"{i + 1} 0 obj\n{obj[i]}\nendobj\n"); }
        int xref = sb.Length;
        sb.Append($"xref\n0 {obj.Length + 1}\n0000000000 65535 f \n");
        foreach (int o in offs) sb.Append($"{o:D10} 00000 n \n");
        sb.Append($"trailer\n<</Size {obj.Length + 1}/Root 1 0 R>>\nstartxref\n{xref}\n%%EOF\n");
        return Encoding.ASCII.GetBytes(sb.ToString());
    }

    public static byte[] Dxf(double[][] r)
    {
        var sb = new StringBuilder("0\nSECTION\n2\nENTITIES\n0\nPOLYLINE\n8\n0\n66\n1\n10\n0.0\n20\n0.0\n30\n0.0\n70\n1\n");
        foreach (var p in r.Take(r.Length - 1)) sb.Append($"0\nVERTEX\n8\n0\n10\n{F(p[0])}\n20\n{F(p[1])}\n30\n0.0\n");
        sb.Append("0\nSEQEND\n8\n0\n0\nENDSEC\n0\nEOF\n");
        return Encoding.ASCII.GetBytes(sb.ToString());
    }
}

// Stand-in for the missing server: photos of trees (api/img), kept in memory; seed images are drawn at start-up.
using System.Buffers.Binary;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Zalbezo.Shared;

namespace Zalbezo.Server;

/// <summary>A stored photo: owner, full image bytes; seeds also give a crown colour and size to draw.</summary>
public class Photo : WebThumb
{
    public string sub { get; set; } = "";
    public byte[]? bin { get; set; }
    public int[]? clr { get; set; }
    public int[]? sz { get; set; }
    public bool Public => rtp >> 8 == 1;
    public WebThumb Thumb() => new() { id = id, tid = tid, idt = idt, iFmt = iFmt, losz = losz, sTitle = sTitle, iTp = iTp, Txt = Txt, rtp = rtp, imgThumb = imgThumb };
}

public static class PhotoStore
{
    public static readonly Dictionary<string, Photo> All = new();
    public static int Last;

    /// <summary>Seeds the store anew (each start of the stand-in).</summary>
    public static void Reset()
    {
        All.Clear(); Last = 0;
        foreach (var p in Seed.Load<List<Photo>>("photos.json"))
        {
            p.bin = Bmp(p.sz![0], p.sz[1], p.clr!);
            p.losz = p.bin.Length;
            p.imgThumb = "data:image/bmp;base64," + Convert.ToBase64String(Bmp(p.sz[0] / 4, p.sz[1] / 4, p.clr!));
            All[p.id] = p;
            Last = Math.Max(Last, int.Parse(p.id[1..]));
        }
    }

    /// <summary>A 24-bit BMP of a tree: sky, crown in colour c, trunk, grass.</summary>
    static byte[] Bmp(int w, int h, int[] c)
    {
        int rs = (w * 3 + 3) & ~3;
        var b = new byte[54 + rs * h];
        b[0] = (byte)'B'; b[1] = (byte)'M'; b[10] = 54; b[14] = 40; b[26] = 1; b[28] = 24;
        BinaryPrimitives.WriteInt32LittleEndian(b.AsSpan(2), b.Length);
        BinaryPrimitives.WriteInt32LittleEndian(b.AsSpan(18), w);
        BinaryPrimitives.WriteInt32LittleEndian(b.AsSpan(22), h);
        for (int y = 0; y < h; y++)
            for (int x = 0; x < w; x++)
            {
                double u = (x - w / 2.0) / w, v = (double)y / h;   // v: 0 at the bottom row
                int[] p = v < .15 ? [90, 150, 60] : u * u + (v - .6) * (v - .6) * ((double)h * h / w / w) < .04 ? c
                    : Math.Abs(u) < .04 && v < .5 ? [100, 70, 40] : [(int)(150 + 60 * v), (int)(190 + 40 * v), 235];
                int o = 54 + y * rs + x * 3;
                b[o] = (byte)p[2]; b[o + 1] = (byte)p[1]; b[o + 2] = (byte)p[0];
            }
        return b;
    }
}

[ApiController, Authorize, Route("api/img")]
public class ImgController : ControllerBase
{
    const int Chunk = 32768;
    string? Sub => User.FindFirst("sub")?.Value;

    /// <summary>sid: the tree's photos (own or public); tx/ty/bx/by: public (and own) photos of trees in the box, anonymous too; nothing: the account's own.</summary>
    [HttpGet("FetchThumbs"), AllowAnonymous]
    public IActionResult FetchThumbs(string? sid, double? tx, double? ty, double? bx, double? by)
    {
        string? sub = Sub;
        bool box = tx != null && ty != null && bx != null && by != null;
        if (!box && sub == null) return Challenge();
        HashSet<string> inBox = new();
        if (box)
            lock (MapStore.Areas)
                inBox = MapStore.Trees.Values.Where(t => t.ft.geometry.coordinates is [var x, var y]
                    && x >= Math.Min(tx!.Value, bx!.Value) && x <= Math.Max(tx.Value, bx.Value)
                    && y >= Math.Min(ty!.Value, by!.Value) && y <= Math.Max(ty.Value, by.Value)).Select(t => t.ft.id).ToHashSet();
        lock (PhotoStore.All)
            return Ok(PhotoStore.All.Values.Where(p => p.bin != null
                && (box ? inBox.Contains(p.tid!) && (p.Public || p.sub == sub) : sid != null ? p.tid == sid && (p.Public || p.sub == sub) : p.sub == sub))
                .Select(p => p.Thumb()).ToList());
    }

    /// <summary>The stored full image from offset, at most Chunk bytes.</summary>
    [HttpGet("GetChunk{id}/{offset:long}"), AllowAnonymous]
    public ActionResult<FileChunk> GetChunk(string id, long offset)
    {
        lock (PhotoStore.All)
        {
            if (!PhotoStore.All.TryGetValue(id, out var p) || p.bin == null || !(p.Public || p.sub == Sub) || offset < 0 || offset >= p.bin.Length)
                return NotFound();
            return new FileChunk { Data = p.bin[(int)offset..(int)Math.Min(offset + Chunk, p.bin.Length)], Offset = offset };
        }
    }

    [HttpPost("NewTImg")]
    public ActionResult<WebThumb> NewTImg(WebThumb w)
    {
        if (string.IsNullOrEmpty(w.tid)) return BadRequest();
        lock (PhotoStore.All)
        {
            var p = new Photo { id = "I" + ++PhotoStore.Last, sub = Sub!, tid = w.tid, idt = w.idt ?? DateTime.Now, iFmt = w.iFmt, sTitle = w.sTitle, iTp = w.iTp, Txt = w.Txt, rtp = w.rtp };
            PhotoStore.All[p.id] = p;
            return p.Thumb();
        }
    }

    /// <summary>Stores the full image (a data URL) of an own photo; its thumbnail is the same data URL.</summary>
    [HttpPost("UplFImg")]
    public ActionResult<WebThumb> UplFImg(WebThumb w)
    {
        int i = w._fi?.IndexOf(";base64,") ?? -1;
        if (i < 0) return BadRequest();
        lock (PhotoStore.All)
        {
            if (!PhotoStore.All.TryGetValue(w.id, out var p) || p.sub != Sub) return NotFound();
            p.bin = Convert.FromBase64String(w._fi![(i + 8)..]);
            p.losz = p.bin.Length;
            p.iFmt = w.iFmt ?? p.iFmt;
            p.imgThumb = w._fi;
            return p.Thumb();
        }
    }

    [HttpPost("DelImage")]
    public List<string> DelImage(List<string> ids)
    {
        lock (PhotoStore.All)
            return ids.Where(id => PhotoStore.All.TryGetValue(id, out var p) && p.sub == Sub && PhotoStore.All.Remove(id)).ToList();
    }
}

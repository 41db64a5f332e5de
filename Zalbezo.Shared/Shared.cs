namespace Zalbezo.Shared;

/// <summary>Photo record of a tree: thumbnail, full image (data URL in _fi on upload) and its size.</summary>
public class WebThumb
{
    public string id { get; set; }
    public string? tid { get; set; }
    public DateTime? idt { get; set; }
    public string? _fi { get; set; }
    public int? iFmt { get; set; }
    public long? losz { get; set; }
    public string? sTitle { get; set; }
    public short? iTp { get; set; }
    public string? Txt { get; set; }
    public short? rtp { get; set; }
    public string? imgThumb { get; set; }
}

public class FileChunk
{
    public byte[] Data { get; set; }
    public long Offset { get; set; }
}

/// <summary>Custom map layer of an account (claim "amp"): tpu 1 = overlay, else base layer.</summary>
public class WMS
{
    public int? tpu { get; set; }
    public string nm { get; set; }
    public string url { get; set; }
    public string lyr { get; set; }
}

public class DatErr
{
    public int ErrN { get; set; }
    public string ErrMsg { get; set; }
}

public enum DbErr { CalendarLink = 1 }

public static class com
{
    public static bool NoE(string? s) => string.IsNullOrEmpty(s);
}

/*
 * Shapes the JSON of two GeoJSON feature collections, one of areas and one of trees, so they can
 * be bound by property name. Every feature carries its own geometry, and each geometry names its
 * coordinate system through the shared Crs and Properties types declared at the end.
 */
namespace Zalbezo.Shared.Gis;

/// <summary>GeoJSON FeatureCollection of areas (ids "F-n"), coordinates in EPSG:3857.</summary>
public class FlaeGCl
{
    public string type { get; set; }
    public IList<Feature> features { get; set; }

    public class Feature
    {
        public string id { get; set; }
        public string type { get; set; }
        public Properties properties { get; set; }
        public Geometry geometry { get; set; }
    }
    public class Properties
    {
        public string? oid { get; set; }
        public double? fsz { get; set; }
        public string[]? sbd { get; set; }
        public string? fnm { get; set; }
        public string? paz { get; set; }
        public string? kg { get; set; }
    }
    public class Geometry
    {
        public Crs crs { get; set; }
        public string type { get; set; }
        /// <summary>
        /// GeoJSON polygon layout: the outer array holds the rings, each ring holds its positions,
        /// and each position is [x, y].
        /// </summary>
        public double[][][] coordinates { get; set; }
    }
}

/// <summary>GeoJSON FeatureCollection of trees (ids "T&lt;area number&gt;-&lt;hex&gt;").</summary>
public class TreeGCl
{
    public string type { get; set; }
    public IList<Feature> features { get; set; }

    public class Feature
    {
        public string id { get; set; }
        public string type { get; set; }
        public Props properties { get; set; }
        public Geometry geometry { get; set; }
    }
    public class Props
    {
        public string? mname { get; set; }
        public float? csd { get; set; }
        public int? bop { get; set; }
        public string? ctn { get; set; }
        public string? spe { get; set; }
    }
    public class Geometry
    {
        public Crs crs { get; set; }
        public string type { get; set; }
        /// <summary>
        /// A single position [x, y]. The photo box search in ImgController only matches arrays of
        /// exactly two numbers, so a point that also carries a height falls outside every box.
        /// </summary>
        public double[] coordinates { get; set; }
    }
}

public class Crs
{
    public Properties properties { get; set; }
    public string type { get; set; }
}

public class Properties
{
    public string name { get; set; }
}

// Stand-in for the missing server: the species catalogue (api/pdt, anonymous; api/data) and the measures catalogue.
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Zalbezo.Shared.BKat;

namespace Zalbezo.Server;

/// <summary>data/catalogue.json.</summary>
public class Catalogue
{
    public List<BFBFam> fam { get; set; } = new();
    public List<BFArt> spe { get; set; } = new();
    public List<BFCtv> ctv { get; set; } = new();
    public Dictionary<string, List<MSKat>> msk { get; set; } = new();
}

[ApiController, Route("api")]
public class CatalogueController : ControllerBase
{
    static readonly Catalogue Cat = Seed.Load<Catalogue>("catalogue.json");

    /// <summary>k = 0 every species, else those whose category (apr &gt;&gt; 8) is k; no apr counts as category 1.</summary>
    [HttpGet("pdt/GetSpByKat{k:int}")]
    public List<BFArt> GetSpByKat(int k) => Cat.spe.Where(p => k == 0 || (p.apr.HasValue ? p.apr >> 8 == k : k == 1)).ToList();

    [HttpGet("data/GetSpByKat{k:int}"), Authorize]
    public List<BFArt> GetSpByKatAcc(int k) => GetSpByKat(k);

    [HttpGet("pdt/GetBotFam")]
    public List<BFBFam> GetBotFam() => Cat.fam;

    [HttpGet("pdt/GetCvBySp{sid}")]
    public List<BFCtv> GetCvBySp(string sid) => Cat.ctv.Where(p => p.aid == sid).ToList();

    [HttpGet("data/GetMSColl{id}"), Authorize]
    public List<MSKat> GetMSColl(string id) => Cat.msk.GetValueOrDefault(id) ?? new();
}

/*
 * Client for server read endpoints, mostly through the unauthenticated named client: image and
 * script chunks, script lengths, a name lookup and botanical catalogue lists. The catalogue
 * methods ask the cache service first. When CheckData reports the scope, and key, as present, the
 * cached object is cast and returned; otherwise the list is fetched, stored with UpdateLDt and
 * returned. Non-success statuses, null bodies and caught exceptions are logged and end in null, or
 * -1 for lengths.
 */
using System.Net.Http.Json;
using Zalbezo.Client.Service;
using Zalbezo.Shared;
using Zalbezo.Shared.BKat;

namespace Zalbezo.Client.Data
{
  /// <summary>
  /// Service for unauthenticated (public) accessed (ie img thumb)
  /// </summary>
  
  public class BFPubWebService : IBFPubWebService
  {
    //UNAUTH CLIENT!
    private readonly HttpClient _httpNA;
    /// <summary>
    /// Default injected client; only GetSpeByKat uses it, and only when the cache service reports a
    /// role.
    /// </summary>
    private readonly HttpClient _http;

    private IBFCacheService _bfc { get; set; }
    public BFPubWebService(IHttpClientFactory clf, IBFCacheService bfc, HttpClient cl)
    {
      _httpNA = clf.CreateClient("Zalbezo.ServerAPI.NoAuthenticationClient");
      _bfc = bfc;
      _http = cl;
    }



  public async Task<FileChunk> DownloadFileChunk(string sfile, long offset)
    {
      try
      {
        // sfile and offset are appended directly, so the route is the file part followed by "/"
        // and the byte offset.
        HttpResponseMessage response = await _httpNA.GetAsync("api/img/GetChunk" + sfile + "/" + offset);
        if (response.IsSuccessStatusCode)
          return await response.Content.ReadFromJsonAsync<FileChunk>();
      }
      catch (HttpRequestException) { Console.WriteLine("BFPubWebService::DownloadFileChunk HTTP Exception"); }
      return null;
    }

    /// <summary>
    /// -1 covers a failed request, a non-success status and a body Convert.ToInt64 cannot parse,
    /// since that throws inside the try.
    /// </summary>
    public async Task<long> GetJSFileSize(string sfile)
    {
      try
      {
        HttpResponseMessage response = await _httpNA.GetAsync("api/lazyjs/GetLength" + sfile);
        if (response.IsSuccessStatusCode)
        {
          var rsl = await response.Content.ReadAsStringAsync();
          Console.WriteLine("JS file length  " +rsl);
          return Convert.ToInt64(rsl);
        }
      }
      catch (Exception) { return -1; }
      return -1;
    }
    public async Task<FileChunk> GetJSLazyFile(string sfile, long offset)
    {
      try
      {
        HttpResponseMessage response = await _httpNA.GetAsync("api/lazyjs/GetChunk" + sfile + "/" + offset);
        if (response.IsSuccessStatusCode)
          return await response.Content.ReadFromJsonAsync<FileChunk>();
      }
      catch (HttpRequestException) { Console.WriteLine("BFPubWebService::DownloadFileChunk HTTP Exception"); }
      return null;
    }



    public async Task<IEnumerable<Gmd>> GetAtGmdByTx(string stx)
    {
      try
      {
        HttpResponseMessage response = await _httpNA.GetAsync("api/pdt/GmdATByNm" + stx);
        if (response.IsSuccessStatusCode)
          return await response.Content.ReadFromJsonAsync<IEnumerable<Gmd>>();
      }
      catch (HttpRequestException) { Console.WriteLine("BFPubWeb::GetAtGmdByTx - Unexpected Service error"); }
      return null;
    }

    public async Task<IList<BFBFam>> GetBFamAll()
    {
      // A cache hit skips the network; a miss fetches the whole family list under DatScope.BotFam.
      if (!_bfc.CheckData(DatScope.BotFam))
      {
        try
        {
          HttpResponseMessage response = await _httpNA.GetAsync("api/pdt/GetBotFam");
          if (response.IsSuccessStatusCode)
          {
            IList<BFBFam> drs = await response.Content.ReadFromJsonAsync<IList<BFBFam>>();
            if (drs != null)
            {
              _bfc.UpdateLDt(DatScope.BotFam, drs);
              return drs;
            }
            else
              Console.WriteLine("JSON_ERROR:: GetBFamAll");
          }
        }
        catch (Exception) { Console.WriteLine("BFDat:: Unexpected Exception fetching objtype data"); }
      }
      else
        return (IList<BFBFam>)_bfc.Get(DatScope.BotFam);
      return null;
    }


    public async Task<IList<BFArt>> GetSpeByKat(SPKat kt)
    {
      if(!_bfc.CheckData(DatScope.Spec, kt))
      { 
      try
      {
        HttpResponseMessage response;
          // A known role switches to the authenticated client; the route ends with the numeric
          // value of kt.
          if(_bfc.Role!=null)
            response = await _http.GetAsync("api/pdt/GetSpByKat" + (int)kt);
          else
            response = await _httpNA.GetAsync("api/pdt/GetSpByKat" + (int)kt);
          if (response.IsSuccessStatusCode)
        {
          IList<BFArt> drs = await response.Content.ReadFromJsonAsync<IList<BFArt>>();
          if (drs != null)
          {
            await _bfc.UpdateLDt(DatScope.Spec, drs,kt);
            //return the requested list again (incl pg-reqs>0
              return kt < SPKat.IndEx ? drs : (IList<BFArt>)_bfc.Get(DatScope.Spec, kt);
          }
          else
            Console.WriteLine("JSON_ERROR:: GetSpecByKat");
        }
      }
      catch (Exception) { Console.WriteLine("BFDat:: Unexpected Exception fetching Species data"); }
      }
      else
        return (IList<BFArt>)_bfc.Get(DatScope.Spec, kt);
      return null;
    }
    // CVs by species id (kat >1)
    public async Task<IList<BFCtv>> GetSortenBySpe(string sid)
    {
      // Cultivars are cached under the species id as key, checked here and stored below with the
      // same sid.
      if (!_bfc.CheckData(DatScope.Ctv,sid))
      {
        try
        {
          
          HttpResponseMessage response = await _httpNA.GetAsync("api/pdt/GetCvBySp" + sid);
          if (response.IsSuccessStatusCode)
          {
            IList<BFCtv> drs = await response.Content.ReadFromJsonAsync<IList<BFCtv>>();
            if (drs != null)
            {
              _bfc.UpdateLDt(DatScope.Ctv, drs, sid);
              return drs;
            }
            else
              Console.WriteLine("JSON_ERROR:: GetSpecByKat");
          }
        }
        catch (Exception) { Console.WriteLine("BFDat:: Unexpected Exception fetching cultivar data"); }
      }
      else
        return (IList<BFCtv>)_bfc.Get(DatScope.Ctv, sid);
      return null;
    }
  }
}

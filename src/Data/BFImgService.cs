/*
 * Client-side image service that fetches thumbnail lists from the server, keeps them in an
 * in-memory list shared by every method, and downloads full images chunk by chunk. Each loaded
 * image is cached as a base64 data URL on its thumbnail. GetFullImage only finds ids already in
 * that list, so GetWebThumbsAsync or UpldImg must add them first. Requests use the authenticated
 * client when the cache service reports a role, otherwise the unauthenticated named client. A
 * newer full-image request cancels the one before it through a shared CancellationTokenSource, and
 * deletions remove entries from the list.
 */
using System.Net.Http.Json;
using Zalbezo.Client.Service;
using Zalbezo.Client.Pages;
using Zalbezo.Shared;

// Service class responsible for image handling
namespace Zalbezo.Client.Data
{

  public class BFImgService : IBFImgService
  {
    // Different Http clients
    private readonly HttpClient _http;
    /// <summary>
    /// Named client from the factory for requests without authentication, used when no role is
    /// known or the caller asks for it.
    /// </summary>
    private readonly HttpClient _httpNA;
    /// <summary>
    /// Cache service; a non-null Role on it is what selects the authenticated client in
    /// GetWebThumbsAsync.
    /// </summary>
    protected IBFCacheService _bfcs;

    /// <summary>
    /// Per-tree timestamps consulted by CheckTreeThumb.
    /// </summary>
    private Dictionary<string, DateTime> dcTI = new();

    private enum TLS
    {
      prt = 0,
      all = 1

    }
    private TLS ldScope;
    /// <summary>
    /// Thumbnail list shared by all methods: fetches and uploads append to it, deletes remove from
    /// it, and GetFullImage looks ids up here and stores the loaded data URL on the entry.
    /// </summary>
    private List<WebThumb> lstImg = new();
    private DateTime? ltUpd;

    /// <summary>
    /// Belongs to the full-image download in progress, if any; GetFullImage cancels and replaces it
    /// when a new request starts.
    /// </summary>
    private CancellationTokenSource _cancelTS;


    public BFImgService(HttpClient httpClient, IHttpClientFactory clf, IBFCacheService bfc)
    {
      _http = httpClient;
      _httpNA = clf.CreateClient("Zalbezo.ServerAPI.NoAuthenticationClient");
      _bfcs = bfc;
    }

    /// <summary>
    /// Returns null, meaning go to the server, unless dcTI has an entry for tid whose time plus 12
    /// hours lies before now; then it returns the listed thumbnails with that tid. It runs
    /// synchronously despite the async signature.
    /// </summary>
    public async Task<IList<WebThumb>> CheckTreeThumb(string tid)
    {
      if (dcTI.ContainsKey(tid))
      {
        if(dcTI[tid].AddHours(12) < DateTime.Now && lstImg!=null)
          return lstImg.Where(p=>p.tid==tid).ToList();
      }
      return null;
    }
    /// <summary>
    /// fetch webthumb information
    /// </summary>
    /// <param name="sid">tid</param>
    /// <param name="cbx">array[4] for double lat lon ~tx,ty,bx,by</param>
    /// <returns></returns>

    public async Task<IList<WebThumb>> GetWebThumbsAsync(string sid=null, double[] cbx = null)
    {
      bool auth = _bfcs.Role != null;
      try
      {
        if (sid != null)
        {
          var res = await CheckTreeThumb(sid);
          // A non-null result from the tree check skips the network call.
          if (res != null) return res;
        }
        //if tid == null fetch personal thumbs

        string scb = sid != null ? "?sid=" + sid :
               cbx != null ?
               "?tx=" + Convert.ToSingle(cbx[0]).ToString("F").Replace(',', '.') + "&ty=" + Convert.ToSingle(cbx[1]).ToString("F").Replace(',', '.') + "&bx=" + Convert.ToSingle(cbx[2]).ToString("F").Replace(',', '.') + "&by=" + Convert.ToSingle(cbx[3]).ToString("F").Replace(',', '.') :

               "";
        // The query is sid if given, else the bounding box, else empty. Each coordinate goes
        // through float and the "F" format, and commas become dots, so a decimal-comma culture
        // still sends dots: 48.1372 gives "48,14" under a German culture, sent as "48.14".
        string sRoute = "api/img/FetchThumbs" + scb;
        HttpResponseMessage resp;
        if (auth)
          resp = await _http.GetAsync(sRoute);
        // tree image request is .NOAUTH!!
        else
          resp = await _httpNA.GetAsync(sRoute);

        if (resp.IsSuccessStatusCode)
        {
          IEnumerable<WebThumb> rslt = await resp.Content.ReadFromJsonAsync<IEnumerable<WebThumb>>();
          // Results are appended without removing earlier copies, so repeated fetches can list the
          // same thumbnail more than once. A null body makes AddRange throw, which the catch turns
          // into null.
          lstImg.AddRange(rslt);
          // Callers get the newest idt first; the shared list keeps server order.
          return rslt.OrderByDescending(p => p.idt).ToList();
        }
      }
      catch (Exception) { Console.WriteLine("ImgService:: Unexpected Error fetching thumb images"); }
      return null;
    }
    /// <summary>
    /// Body shape of a 302 Found chunk response; FetchChunk reads only data and wraps it into a
    /// FileChunk.
    /// </summary>
    public class ImgFnd
    {
      public byte[] data { get; set; }
      public long iln { get; set; }
    }

    public async Task<string> GetFullImage(bool IsAuth, string siid)
    {

      // Cancels any earlier download: its loop sees the cancelled token before its next chunk,
      // stops as failed and returns null.
      if (_cancelTS != null)
      {
        _cancelTS.Cancel();
        _cancelTS.Dispose();
        _cancelTS = null;
      }
      //fetch ImageFile record for thumb..
      WebThumb tmb = lstImg.FirstOrDefault(p => p.id == siid);
      // Unknown ids return null; an entry that already holds a data URL is returned without
      // downloading.
      if (tmb == null) { Console.WriteLine("Unknown thumb");  return null; }
      else if (tmb._fi != null) return tmb._fi;
      HttpClient http;
      if (IsAuth)
        http = _http;
      else
        http = _httpNA;
      // Keeps the low eight bits of iFmt, which pick the MIME type below: 513 (0x201) minus 512
      // gives 1, webp; 256 gives 0, jpeg.
      int iFTp = tmb.iFmt.Value - ((tmb.iFmt.Value >> 8) << 8);
      if (tmb != null)
      {
        // Without a known size in losz no download is attempted and null is returned.
        if (tmb.losz != null)
        {
          _cancelTS = new CancellationTokenSource();
          _cancelTS.Token.ThrowIfCancellationRequested();
          // This download keeps its own source: a newer request cancels it and takes _cancelTS over.
          var cts = _cancelTS;
          var ct = cts.Token;

          long ttb = tmb.losz.Value;
          long lbt = 0;
          // The buffer is sized to losz and each chunk is copied at the running offset, so chunk
          // lengths must add up to losz; offsets are converted to int.
          byte[] btrs = new byte[ttb];
          // -1 means no error; 0 means request failed or a newer request stopped this one, 1 means
          // not found, 2 means an empty chunk, which stops the loop instead of spinning forever.
          Int16 bErr = -1;
          while (lbt < ttb)
          {
            // Cancellation is checked only between chunks; a cancelled token yields null, recorded
            // as failure code 0.
            FileChunk ck = ct.IsCancellationRequested ? null : await Task.Run(()=>FetchChunk(http, siid, lbt, ct));
            if(ck!=null)
            {
              if (ck.Data != null)
              {
                if (ck.Data.Length > 0)
                {
                  Buffer.BlockCopy(ck.Data, 0, btrs, Convert.ToInt32(lbt), ck.Data.Length);
                  lbt += ck.Data.Length;
                }
                else { bErr = 2; break; }
              }
              else { bErr = 1; break; }
            }
            else { bErr = 0; break; }
          }
          if (bErr >= 0)
          {
            if (bErr == 1) Console.WriteLine("Error: image file not found");
            else Console.WriteLine("FAIL: Could not load image");
            // Only the download that still owns _cancelTS cancels and clears it; if a newer
            // request replaced it, that request's source is left alone.
            if (_cancelTS == cts)
            {
              _cancelTS.Cancel();
              _cancelTS.Dispose();
              _cancelTS = null;
            }
            return null;
          }
          Console.WriteLine("BFImg>> loaded " + tmb.id);
          // On success the source is likewise released only if it is still this download's.
          if (_cancelTS == cts)
          {
            _cancelTS.Dispose();
            _cancelTS = null;
          }
          // transform byte array to img source string
          tmb._fi = string.Format("data:{0};base64,{1}", iFTp < 1 ? "image/jpeg" : "image/webp", Convert.ToBase64String(btrs));
          return tmb._fi;
        }
      }
      return null;
    }
    /// <summary>
    /// Maps the server reply to what the loop in GetFullImage expects: success gives the JSON
    /// chunk, 302 Found gives ImgFnd bytes wrapped at the requested offset, 404 gives a chunk with
    /// null Data (not found), and any other status or an HttpRequestException gives null (failure).
    /// siid is appended to the route with no separator.
    /// </summary>
    private async Task<FileChunk> FetchChunk(HttpClient http, string siid, long offs, CancellationToken ct)
    {
      try
      {
        HttpResponseMessage response = await http.GetAsync("api/img/GetChunk" + siid + "/" + offs);
        
        if (response.IsSuccessStatusCode)
          return await response.Content.ReadFromJsonAsync<FileChunk>();
        else if (response.StatusCode == System.Net.HttpStatusCode.Found)
        {
          ImgFnd ltx = await response.Content.ReadFromJsonAsync<ImgFnd>();
          return new FileChunk { Data = ltx.data, Offset = offs };
        }
        else if(response.StatusCode == System.Net.HttpStatusCode.NotFound)
        {
          return new FileChunk { Data = null, Offset = 0 };
        }
      }
      catch (HttpRequestException) { Console.WriteLine("BFPubWebService::DownloadFileChunk HTTP Exception"); }
      return null;
    }

    /// <summary>
    /// create new image record
    /// </summary>
    /// <param name="img"></param>
    /// <returns></returns>
    public async Task<string> CreateNewImg(WebThumb img)
    {
      try
      {
        // Posts a fresh copy carrying only metadata fields, so image data and thumbnail are not
        // sent; the id in the server's reply is what gets returned.
        var response = await _http.PostAsJsonAsync<WebThumb>("api/img/NewTImg", 
          new WebThumb()
          {
            id = img.id,
            iFmt = img.iFmt,
            tid = img.tid,
            sTitle = img.sTitle,
            iTp = img.iTp,
            idt = img.idt,
            Txt = img.Txt,
            rtp = img.rtp
          } );
        if (response.IsSuccessStatusCode)
        {
          
          return (await response.Content.ReadFromJsonAsync<WebThumb>()).id;
         

        }
        else
          Console.WriteLine("Error creating Img");
      }
      catch(Exception)
      {
        Console.WriteLine("BFImg:: Unexpected error creating new image");
      }
      return null;
    }
    // required: id, tid, iFmt, sFi
    public async Task<bool> UpldImg(object caller, WebThumb img)
    {
      try
      {
        // Sends the image data with blank title and tree id. On success the server's thumbnail is
        // copied onto img, img joins the shared list so GetFullImage returns its _fi directly, and
        // a caller that is the Index page is notified.
        var response = await _http.PostAsJsonAsync<WebThumb>("api/img/UplFImg", new WebThumb() { id = img.id, _fi = img._fi, iFmt=img.iFmt, sTitle="", tid="" });
        if (response.IsSuccessStatusCode)
        {
          WebThumb ltx = await response.Content.ReadFromJsonAsync<WebThumb>();
          img.imgThumb = ltx.imgThumb;
          lstImg.Add(img);
          if (caller is Pages.Index idx)
            idx.ImgUploadDone(new WebThumb() { id = img.id, imgThumb = ltx.imgThumb });
          return true;
        }
        else
          Console.WriteLine("Error uploading high-res image");
      }

      catch (Exception)
      {
        Console.WriteLine("Unexpected error uploading full image");
      }
      // Reached only when the upload was refused or threw.
      return false;
    }

    /// <summary>
    /// Three outcomes: true after the server accepts and matching entries leave the shared list
    /// (ids not in it are skipped), false if the server refuses and the list is untouched, null if
    /// the request throws.
    /// </summary>
    public async Task<bool?> DeleteImage(IList<string> idxs)
    {
      try
      {
        var response = await _http.PostAsJsonAsync<IList<string>>("api/img/DelImage", idxs);
        if (response.IsSuccessStatusCode)
        {
          foreach (string idx in idxs)
          {
            WebThumb ltx = lstImg.FirstOrDefault(p => p.id == idx);
            if (ltx != null)
              lstImg.Remove(ltx);
          }
          return true;
        }
        return false;
      }
      catch (Exception) { Console.WriteLine("Unknown Error deleting images"); }
      return null;

    }

  }
}

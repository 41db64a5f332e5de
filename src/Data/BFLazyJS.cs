using System.Net.Http.Json;
using Microsoft.JSInterop;
using Zalbezo.Shared;

namespace Zalbezo.Client.Data
{
  /// <summary>
  /// Class to provide on-demand loading of javascript library files
  /// </summary>
  
  public class BFLazyJS : IBFLazyJS, IDisposable
  {
    private readonly IJSRuntime js;
    private readonly HttpClient httpNA;
    private bool IsLoading;
    /// <summary>
    /// With an empty list FetchLazyJS loads nothing.
    /// </summary>
    private readonly string[] jsFiles = new string[] {
    };
    public BFLazyJS(IJSRuntime jsrt ,IHttpClientFactory clf)
    {
      js = jsrt;
      httpNA = clf.CreateClient("Zalbezo.ServerAPI.NoAuthenticationClient");
    }

    public async Task InitLazy(int idel=1000)
    {
      await Task.Delay(idel);
      Console.WriteLine("JSLazy - starting lazy js load");
      await FetchLazyJS();
    }
    public async Task FetchLazyJS()
    {
      // Guards against overlapping loads while one is still running; the flag is not reset if a
      // call throws.
      if (IsLoading) return;
      IsLoading = true;

      for (int i=0;i<jsFiles.Length;i++)
      {
        // The PWA cache is tried first; the server is contacted only on a miss.
        if (!await js.InvokeAsync<bool>("bfapp.LoadJSFromPWACache", jsFiles[i]))
        {
          // file in pwa cache not available --> fetch file length from server
          
          await FetchJSFile(jsFiles[i]);
        }
      }


      IsLoading = false;
    }

    public async Task FetchJSFile(string sfile)
    {
      var rsl = await GetJSFileSize(sfile);
      Console.WriteLine("rsl " + rsl);
      // A size of -1 on error or 0 for an empty file skips the download.
      if (rsl > 0)
      {
        long ttb = rsl;
        long lbt = 0;
        byte[] btrs = new byte[ttb];
        bool bErr = false;
        while (lbt < ttb)
        {
          FileChunk ck = await GetJSLazyFile(sfile, lbt);
          // if chunk is still null req timed out -
          if (ck != null)
          {
            // A chunk with null Data throws here; a null or empty chunk is handled as an error.
            Buffer.BlockCopy(ck.Data, 0, btrs, Convert.ToInt32(lbt), ck.Data.Length);
            lbt += ck.Data.Length;
          }
          if (ck == null || ck.Data.Length == 0)
          {
            Console.WriteLine("# Error js lazy loading!");
            bErr = true;
            break;
          }

        }
        if (!bErr)
        {
          Console.WriteLine("Finished downloading:: " + sfile);
          // The bytes reach the script loader as a Uint8Array; it returns the script text.
          string sScript = await js.InvokeAsync<string>("bfapp.AppendScript", btrs);
          if (sScript != null)
          {
            //write to pwa cache
            _ = js.InvokeVoidAsync("bfapp.AppendToPWACache", sfile, sScript);
          }
          }
      }
    }

    public async Task<long> GetJSFileSize(string sfile)
    {
      try
      {
        // The file name is appended directly to the route without a separator.
        HttpResponseMessage response = await httpNA.GetAsync("api/lazyjs/GetLength" + sfile);
        if (response.IsSuccessStatusCode)
        {
          var rsl = await response.Content.ReadAsStringAsync();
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
        HttpResponseMessage response = await httpNA.GetAsync("api/lazyjs/GetChunk" + sfile + "/" + offset);
        if (response.IsSuccessStatusCode)
          return await response.Content.ReadFromJsonAsync<FileChunk>();
      }
      catch (HttpRequestException) { Console.WriteLine("BFPubWebService::DownloadFileChunk HTTP Exception"); }
      return null;
    }

    #region IDisposable Support
    public void Dispose()
    {
      httpNA.Dispose();
    }
    #endregion
  }
}

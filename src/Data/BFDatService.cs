/*
 * Client-side data access for contacts, notes, objects, calendar items, species catalogues, web
 * users and GIS collections, done as HTTP calls whose JSON bodies are read into shared model
 * types. Most read methods first ask the cache service whether data for a scope and filter is
 * already held and return that; otherwise they fetch from the server and hand the result to the
 * cache under the same key. Update, restore and delete methods pass the server's answer, not the
 * caller's input, to the cache, so later cached reads match what the server stored. Failures do
 * not throw to the caller: exceptions and non-success status codes end in a null return, sometimes
 * with a console line. A refused contact delete also leaves an error record per scope, which a
 * later GetLastErr call collects.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Net.Http;
using System.Net.Http.Json;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.WebAssembly.Authentication;
using Zalbezo.Client.Service;
using Zalbezo.Shared;
using Zalbezo.Shared.Gis;
using System.Linq;
using Zalbezo.Shared.BKat;


namespace Zalbezo.Client.Data
{
    /// <summary>
    /// Callers must treat a null result from any public method as a failed request, because
    /// exceptions are caught and logged instead of rethrown.
    /// </summary>
    public class BFDatService : IBFDatService
    {
        /// <summary>
        /// Every URI used below is relative, so requests resolve against the base address this
        /// client was configured with.
        /// </summary>
        private readonly HttpClient _http;
        /// <summary>
        /// Read methods query this cache before going to the network, and write methods push server
        /// results into it. GetAllCts also reads its Role property.
        /// </summary>
        private IBFCacheService _bfc { get; set; }
        private INetInf _net { get; set; }
        /// <summary>
        /// CRole and CSOpt are assigned only in GetAuth.
        /// </summary>
        private string CRole { get; set; }
        private BFCSOpt CSOpt { get; set; }
        /// <summary>
        /// Starts as online and changes only through OnlChanged, which also forwards the new value
        /// to the network-state object.
        /// </summary>
        protected bool IsOnl { get; set; } = true;

        /// <summary>
        /// Holds at most one pending error per scope. DelCts adds an entry when the server refuses
        /// a delete, and GetLastErr removes it when read.
        /// </summary>
        protected Dictionary<DatScope, DatErr> _datErr = new Dictionary<DatScope, DatErr>();

        /// <summary>
        /// The constructor only stores the injected services, so no data is loaded until a method
        /// is called.
        /// </summary>
        public BFDatService(HttpClient httpClient,
                            AuthenticationStateProvider auth, 
                            IBFCacheService bfc, INetInf cn)
        {
            _http = httpClient;
            _bfc = bfc;
            _net = cn;
        }



        /// <summary>
        /// Takes the first "role" claim value, or null if there is none. The "sop" claim is parsed
        /// as hexadecimal, so "1F" becomes 31 before it reaches BFCSOpt. If that claim is missing,
        /// CSOpt keeps its previous value. A value that is not hex makes int.Parse throw a
        /// FormatException, which is not caught here.
        /// </summary>
        async Task GetAuth(AuthenticationStateProvider auth)
        {
            var authState = await auth.GetAuthenticationStateAsync();
            var user = authState.User;
            CRole = user.Claims.FirstOrDefault(p => p.Type == "role")?.Value;
            var sop = user.Claims.FirstOrDefault(p => p.Type == "sop");
            if (sop != null)
            {
                CSOpt = new BFCSOpt(int.Parse(sop.Value, System.Globalization.NumberStyles.HexNumber));
            }
        }

        /// <summary>
        /// Sets the local flag and the network-state object from the same value so the two stay in
        /// step.
        /// </summary>
        public void OnlChanged(bool iso)
        {
            IsOnl = iso;
            _net.ChangeState(iso);
        }
  
        /// <summary>
        /// Each error can be read once. The integer is cast straight to DatScope, so callers pass
        /// the scope's numeric value. A found entry is returned and removed, and a second call for
        /// the same scope returns null until another failure is recorded.
        /// </summary>
        public DatErr GetLastErr(int dtscp)
        {
            DatScope sc = (DatScope)dtscp;
            if (_datErr.ContainsKey(sc))
            {
                var dr = _datErr[sc];
                _datErr.Remove(sc);
                return dr;
            }
            return null;
        }


        #region CONTACT_INFOS
        /// <summary>
        /// On a cache miss the filter is reduced for some roles, encoded as one integer in the
        /// route and fetched. On a hit the cached list for that filter is returned.
        /// </summary>
        public async Task<IList<BFCont>> GetAllCts(IList<BFCType> flt = null)
        {
            // Auflistung der Daten mit eigener Api vom Service holen
            // kann bei small datasets
            IList<BFCont> lrs;
            if (!_bfc.CheckData(DatScope.Cts, flt))
            {
                try
                {
                    int iflt = 0;
                    string myRole;
                    // Drops the first character of the cache's role, so a role of "xG" yields "G".
                    // A null role becomes an empty string and matches neither case below.
                    myRole = (_bfc.Role != null) ? _bfc.Role.Substring(1) : "";
                    // For roles G and P the Employee type is removed from the caller's own list
                    // before the request. That reduced list is also the key later given to
                    // UpdateLDt.
                    if (myRole is "G" or "P")
                    {
                        if (flt != null && flt.Contains(BFCType.Employee))
                            flt.Remove(BFCType.Employee);
                    }

                    // The selected types are OR-ed into one integer, so each BFCType value acts as
                    // a bit flag. If the types had the values 1 and 4, the route would be
                    // "api/data/GetBFCtAll5". A null or empty filter sends 0.
                    if (flt != null && flt.Count > 0)
                    {
                        foreach (var fi in flt)
                            iflt |= (int)fi;
                    }
                    var response = await _http.GetAsync($"api/data/GetBFCtAll{iflt}");
                    if (response.IsSuccessStatusCode)
                    {
                        var lrsd = await response.Content.ReadFromJsonAsync<IList<BFCont>>();
                        // Stores the result under the same filter that CheckData was asked about,
                        // so the next call with that filter is served from the cache.
                        await _bfc.UpdateLDt(DatScope.Cts, lrsd, flt);
                        return lrsd;
                    }
                    else
                    {
                        Console.WriteLine("BFDat:: Unexpected Exception fetching Contact data");
                        return null;
                    }
                }
                catch (Exception)
                {
                    Console.WriteLine("BFDat:: Unexpected Exception fetching Contact data");
                    return null;
                }
            }
            else
            {
                // On the cached path the role check above is skipped, and whatever the cache holds
                // for this filter is returned as it is.
                lrs = (IList<BFCont>)_bfc.Get(DatScope.Cts, flt);
            }
            return lrs;
        }
        /// <summary>
        /// Audit lookups are never cached. A null id is replaced by "X" in the route, and a
        /// non-success status returns null without a log line.
        /// </summary>
        public async Task<IList<BFCont>> GetCtsAud(string sid = null)
        {
            // Auflistung der Daten mit eigener Api vom Service holen
            // kann bei small datasets
            try
            {
                string sd = sid ?? "X";
                var response = await _http.GetAsync("api/data/GetBFCtsAud" + sd);
                if (response.IsSuccessStatusCode)
                {
                    return await response.Content.ReadFromJsonAsync<IList<BFCont>>();
                }
            }
            catch (Exception)
            {
                Console.WriteLine("BFDat:: Unexpected Exception fetching Contacts hist data");
            }
            return null;
        }
        /// <summary>
        /// The id string is appended to the route unchanged. The restored contacts from the
        /// response go to ItemUpdate, so the cached contact list reflects them.
        /// </summary>
        public async Task<IList<BFCont>> RestoreCts(string cts)
        {
            try
            {
                var response = await _http.GetAsync("api/data/RestoreBFCt" + cts);
                if (response.IsSuccessStatusCode)
                {
                    var ctsr = await response.Content.ReadFromJsonAsync<IList<BFCont>>();
                    _bfc.ItemUpdate(DatScope.Cts, ctsr);
                    return ctsr;
                }
            }
            catch (Exception)
            {
                Console.WriteLine("BFDat->RestoreCts:: Unexpected Exception restoring contact data");
            }
            return null;
        }
        #endregion


        #region MANAGEMENT_OBJECTS
        /// <summary>
        /// Posts the whole list and caches the server's response rather than upl, so values the
        /// server assigned are what later reads see.
        /// </summary>
        public async Task<IList<BFCont>> UpdateCts(IList<BFCont> upl)
        {
            try
            {
                var response = await _http.PostAsJsonAsync("api/data/UpdBFCts", upl);
                if (response.IsSuccessStatusCode)
                {
                    var bfo = await response.Content.ReadFromJsonAsync<IList<BFCont>>();
                    _bfc.ItemUpdate(DatScope.Cts, bfo);
                    return bfo;
                }
            }
            catch (Exception)
            {
                Console.WriteLine("BFDat->UpdateCts:: Unexpected Exception updating contact data");
            }
            return null;
        }
        /// <summary>
        /// The cache is not touched here: only the updated contact person from the response is
        /// returned.
        /// </summary>
        public async Task<BFCAPers> UpdCtAsp(BFCAPers ap)
        {
            try
            {
                var response = await _http.PostAsJsonAsync("api/data/UpdCtAsp", ap);
                if (response.IsSuccessStatusCode)
                    return await response.Content.ReadFromJsonAsync<BFCAPers>();
            }
            catch (Exception)
            {
                Console.WriteLine("BFDat->UpdCtAsp:: Unexpected Exception updating contact person");
            }
            return null;
        }

        /// <summary>
        /// Deletes the given contact ids and removes from the cache only the ids the server reports
        /// as deleted. A refused delete is recorded for GetLastErr instead of being logged.
        /// </summary>
        public async Task<IList<string>> DelCts(IList<string> cts)
        {
            try
            {
                string querystr = "";
                if (cts != null)
                {
                    foreach (string s in cts)
                        querystr += $"c={s}&";
                }
                // The list ["a","b"] gives "?c=a&c=b". A null or empty list sends the request with
                // no query string.
                string qs = querystr.Length > 0 ? "?" + querystr.TrimEnd('&') : querystr;
                var response = await _http.DeleteAsync("api/data/DelBFCts" + qs);
                if (response.IsSuccessStatusCode)
                {
                    var drs = await response.Content.ReadFromJsonAsync<IList<string>>();
                    await _bfc.RemoveFromLocal(DatScope.Cts, drs);
                    return drs;
                }
                else
                {
                    // The error body is read as a DbErr. CalendarLink gets the calendar-specific
                    // message, and any other value gets the general dependency message.
                    var ers = await response.Content.ReadFromJsonAsync<DbErr>();
                    string msg = "Löschen konnte aufgrund von weiteren Abhängigkeiten nicht durchgeführt werden!";
                    if (ers == DbErr.CalendarLink) // Spezialfall löschen BFTermn geht nicht
                        msg = "Löschen aufgrund von Abhängigkeiten zu Kalender gescheitert!";
                    // The numeric DbErr value and the message stay here until GetLastErr is called
                    // with the contact scope.
                    _datErr.Add(DatScope.Cts, new DatErr() { ErrN = (int)ers, ErrMsg = msg });
                    return null;
                }
            }
            catch (Exception)
            {
                Console.WriteLine("BFDat->DelCts:: Unexpected Exception deleting contact data");
            }
            return null;
        }
        #endregion

        #region BOTANIC_CONFIG_METHODS

        #region MMITEL_BOTANIC_METHODS

        /// <summary>
        /// No filter is involved. ToList gives the caller a new list object on both paths, while
        /// the items themselves are the instances the cache holds.
        /// </summary>
        public async Task<IList<MAKat>> GetAllMAK()
        {
            if (!_bfc.CheckData(DatScope.MAKat))
            {
                try
                {
                    var response = await _http.GetAsync("api/data/GetBFMAKAll");
                    if (response.IsSuccessStatusCode)
                    {
                        var lrs = await response.Content.ReadFromJsonAsync<IList<MAKat>>();
                        await _bfc.UpdateLDt(DatScope.MAKat, lrs);
                        return lrs.ToList();
                    }
                }
                catch (Exception)
                {
                    Console.WriteLine("BFDat:: Unexpected Exception fetching MA Type data");
                }
            }
            else
            {
                return ((IEnumerable<MAKat>)_bfc.Get(DatScope.MAKat)).ToList();
            }
            return null;
        }
        /// <summary>
        /// Uses the same cache-or-fetch pattern for user groups, again returning a new list object
        /// on both paths.
        /// </summary>
        public async Task<IList<BFUGroup>> GetMAGroups()
        {
            if (!_bfc.CheckData(DatScope.MAGrp))
            {
                try
                {
                    var response = await _http.GetAsync("api/data/GetBFUGroups");
                    if (response.IsSuccessStatusCode)
                    {
                        var lrs = await response.Content.ReadFromJsonAsync<IList<BFUGroup>>();
                        await _bfc.UpdateLDt(DatScope.MAGrp, lrs);
                        return lrs.ToList();
                    }
                }
                catch (Exception)
                {
                    Console.WriteLine("BFDat:: Unexpected Exception fetching MA Group data");
                }
            }
            else
            {
                return ((IEnumerable<BFUGroup>)_bfc.Get(DatScope.MAGrp)).ToList();
            }
            return null;
        }
        /// <summary>
        /// Notes are cached per id. The same sid is appended to the route and used as the cache
        /// key, so notes for different ids do not overwrite each other's cache check.
        /// </summary>
        public async Task<IList<BFNote>> GetBFNotes(string sid)
        {
            if (!_bfc.CheckData(DatScope.Nts, sid))
            {
                try
                {
                    var response = await _http.GetAsync("api/data/GetAllBfNotes" + sid);
                    if (response.IsSuccessStatusCode)
                    {
                        var lrs = await response.Content.ReadFromJsonAsync<IList<BFNote>>();
                        await _bfc.UpdateLDt(DatScope.Nts, lrs, sid);
                        return lrs;
                    }
                }
                catch (Exception)
                {
                    Console.WriteLine("BFDat:: Unexpected Exception fetching notes data");
                }
            }
            else
            {
                return ((IEnumerable<BFNote>)_bfc.Get(DatScope.Nts, sid)).ToList();
            }
            return null;
        }

        /// <summary>
        /// The server's response, not upl, is merged into the notes scope of the cache.
        /// </summary>
        public async Task<IList<BFNote>> UpdateNotes(IList<BFNote> upl)
        {
            try
            {
                var response = await _http.PostAsJsonAsync("api/data/UpdNotes", upl);
                if (response.IsSuccessStatusCode)
                {
                    var bfo = await response.Content.ReadFromJsonAsync<IList<BFNote>>();
                    _bfc.ItemUpdate(DatScope.Nts, bfo);
                    return bfo;
                }
            }
            catch (Exception)
            {
                Console.WriteLine("BFDat->UpdateBFObjs:: Unexpected Exception updating objects data");
            }
            return null;
        }
        /// <summary>
        /// A null id is sent as "X". Results are returned directly and are never cached.
        /// </summary>
        public async Task<IList<BFNote>> GetNotesAud(string sid = null)
        {
            // Auflistung der Daten mit eigener Api vom Service holen
            // kann bei small datasets
            try
            {
                string sd = sid ?? "X";
                var response = await _http.GetAsync("api/data/GetNoteAud" + sd);
                if (response.IsSuccessStatusCode)
                {
                    return await response.Content.ReadFromJsonAsync<IList<BFNote>>();
                }
            }
            catch (Exception)
            {
                Console.WriteLine("BFDat:: Unexpected Exception fetching notes audit data");
            }
            return null;
        }
        /// <summary>
        /// nls must not be null: a null list throws inside the loop and ends in the catch, which
        /// returns null. Only the ids the server returns are removed from the cache.
        /// </summary>
        public async Task<IList<string>> DelNotes(IList<string> nls)
        {
            try
            {
                string querystr = "";
                foreach (string s in nls)
                    querystr += $"s={s}&";
                // An empty list sends the delete with no query string at all.
                string qs = querystr.Length > 0 ? "?" + querystr.TrimEnd('&') : "";
                var response = await _http.DeleteAsync("api/data/DelNotes" + qs);
                if (response.IsSuccessStatusCode)
                {
                    var drs = await response.Content.ReadFromJsonAsync<IList<string>>();
                    // Update Cache
                    await _bfc.RemoveFromLocal(DatScope.Nts, drs);
                    return drs;
                }
            }
            catch (Exception)
            {
                Console.WriteLine("BFDat:: Unexpected Exception deleting notes data");
            }
            return null;
        }
        #endregion

        #region BOTANIC-OBJ_METHODS
        /// <summary>
        /// Unlike most readers this tests for a cache hit first. Object ids are sent as repeated s
        /// parameters, and a null or empty list requests all objects.
        /// </summary>
        public async Task<IList<BFObj>> GetBFObj(IList<string> ofl = null)
        {
            if (_bfc.CheckData(DatScope.Obj, ofl))
            {
                return (IList<BFObj>)_bfc.Get(DatScope.Obj, ofl);
            }
            else
            {
                try
                {
                    string querystr = "";
                    if (ofl != null)
                    {
                        foreach (string s in ofl)
                            querystr += $"s={s}&";
                    }
                    var response = await _http.GetAsync("api/data/GetAllObjs" + (querystr.Length > 0 ? "?" + querystr.TrimEnd('&') : ""));
                    if (response.IsSuccessStatusCode)
                    {
                        var lrs = await response.Content.ReadFromJsonAsync<IList<BFObj>>();
                        // The fetched objects are cached under the same id list, so the next call
                        // with that list hits the cache.
                        await _bfc.UpdateLDt(DatScope.Obj, lrs, ofl);
                        return lrs;
                    }
                }
                catch (Exception)
                {
                    Console.WriteLine("BFDat:: Unexpected Exception fetching object data");
                    return null;
                }
            }
            // Reached only when the server answers with a non-success status, because the catch
            // returns on its own.
            return null;
        }

        /// <summary>
        /// Sends the objects and puts the server's returned versions into the object cache.
        /// </summary>
        public async Task<IList<BFObj>> UpdateBFObjs(IList<BFObj> upl)
        {
            try
            {
                var response = await _http.PostAsJsonAsync("api/data/UpdateObjs", upl);
                if (response.IsSuccessStatusCode)
                {
                    var bfo = await response.Content.ReadFromJsonAsync<IList<BFObj>>();
                    _bfc.ItemUpdate(DatScope.Obj, bfo);
                    return bfo;
                }
            }
            catch (Exception)
            {
                Console.WriteLine("BFDat->UpdateBFObjs:: Unexpected Exception updating objects data");
            }
            return null;
        }

        /// <summary>
        /// ols must not be null: a null list throws in the loop and the method returns null from
        /// the catch.
        /// </summary>
        public async Task<IList<string>> DelBFObjs(IList<string> ols)
        {
            try
            {
                string querystr = "";
                foreach (string s in ols)
                    querystr += $"s={s}&";
                // The "?" is always appended, so an empty list produces "api/data/DelObjs?" with
                // an empty query.
                var response = await _http.DeleteAsync("api/data/DelObjs?" + querystr.TrimEnd('&'));
                if (response.IsSuccessStatusCode)
                {
                    var drs = await response.Content.ReadFromJsonAsync<IList<string>>();
                    // Update Cache
                    await _bfc.RemoveFromLocal(DatScope.Obj, drs);
                    return drs;
                }
            }
            catch (Exception)
            {
                Console.WriteLine("BFDat:: Unexpected Exception deleting object data");
            }
            return null;
        }

        /// <summary>
        /// Same audit pattern as for contacts and notes: "X" when no id is given, and no caching.
        /// </summary>
        public async Task<IList<BFObj>> GetObjAud(string sid = null)
        {
            // Auflistung der Daten mit eigener Api vom Service holen
            // kann bei small datasets
            try
            {
                string sd = sid ?? "X";
                var response = await _http.GetAsync("api/data/GetObjsAud" + sd);
                if (response.IsSuccessStatusCode)
                {
                    return await response.Content.ReadFromJsonAsync<IList<BFObj>>();
                }
            }
            catch (Exception)
            {
                Console.WriteLine("BFDat:: Unexpected Exception fetching object audit data");
            }
            return null;
        }      
        #endregion

        #region BOTANIC_KALENDER
        /// <summary>
        /// The calendar has its own cache methods keyed by BFTLScope instead of DatScope. The scope
        /// goes into the route as its integer value.
        /// </summary>
        public async Task<IList<BFTLnItem>> GetBFCalData(BFTLScope scp)
        {
            // Auflistung der Daten mit eigener Api vom Service holen
            // kann bei small datasets
            IList<BFTLnItem> lrs;
            if (!_bfc.CheckCalData(scp))
            {
                try
                {
                    var response = await _http.GetAsync($"api/data/GetCalData{(int)scp}");
                    if (response.IsSuccessStatusCode)
                    {
                        var lrsd = await response.Content.ReadFromJsonAsync<IList<BFTLnItem>>();
                        await _bfc.UpdateCalData(scp, lrsd);
                        return lrsd;
                    }
                    else
                    {
                        Console.WriteLine("BFDat->GetBFCalData:: Unexpected Exception decoding cal data");
                        return null;
                    }
                }
                catch (Exception)
                {
                    Console.WriteLine("BFDat->GetBFCalData:: Unexpected Exception fetching calendar data");
                    return null;
                }
            }
            else
            {
                lrs = _bfc.GetCal(scp);
            }
            return lrs;
        }

        /// <summary>
        /// Audit history is looked up by contact id, with "X" sent when the id is null. The result
        /// is not cached.
        /// </summary>
        public async Task<IList<BFTLnItem>> GetCalAud(string ctid = null)
        {
            // Auflistung der Daten mit eigener Api vom Service holen
            // kann bei small datasets
            try
            {
                string sd = ctid ?? "X";
                var response = await _http.GetAsync("api/data/GetCalAud" + sd);
                if (response.IsSuccessStatusCode)
                {
                    return await response.Content.ReadFromJsonAsync<IList<BFTLnItem>>();
                }
            }
            catch (Exception)
            {
                Console.WriteLine("BFDat->GetCalAud:: Unexpected Exception fetching calendar data");
            }
            return null;
        }
        /// <summary>
        /// Changed items go to the cache through ItemUpdate under DatScope.Cal, whereas
        /// GetBFCalData reads through the scope-keyed calendar cache methods.
        /// </summary>
        public async Task<IList<BFTLnItem>> UpdateCalItems(IList<BFTLnItem> tm)
        {
            try
            {
                var response = await _http.PostAsJsonAsync("api/data/UpdateCal", tm);
                if (response.IsSuccessStatusCode)
                {
                    var lrs = await response.Content.ReadFromJsonAsync<IList<BFTLnItem>>();
                    _bfc.ItemUpdate(DatScope.Cal, lrs);
                    return lrs;
                }
            }
            catch (Exception)
            {
                Console.WriteLine("BFDat->UpdateCalItems:: Unexpected Exception updating calendar items");
            }
            return null;
        }
        public async Task<IList<string>> DelCalItems(IEnumerable<BFTLnItem> lit)
        {
            try
            {
                var lists = JsonContent.Create(lit);
                // HttpClient.DeleteAsync has no overload with a request body, so the message is
                // built by hand to send the items as JSON with the DELETE method.
                HttpRequestMessage hrm = new HttpRequestMessage() { Content = lists, Method = HttpMethod.Delete, RequestUri = new Uri("api/data/RemoveCal", UriKind.Relative) };
                var response = await _http.SendAsync(hrm);
                if (response.IsSuccessStatusCode)
                {
                    var lrs = await response.Content.ReadFromJsonAsync<IList<string>>();
                    // The server returns the removed ids, and only those are dropped from the Cal
                    // scope of the cache.
                    await _bfc.RemoveFromLocal(DatScope.Cal, lrs);
                    return lrs;
                }
            }
            catch (Exception)
            {
                Console.WriteLine("BFDat->UpdateCalItems:: Unexpected Exception updating calendar items");
            }
            return null;
        }
        #endregion

        #region BOTANIC-OBJTYPE_METHODS
        /// <summary>
        /// Object types use the unfiltered cache-or-fetch pattern. A cache hit is cast straight to
        /// IList&lt;BFObjType&gt;.
        /// </summary>
        public async Task<IList<BFObjType>> GetObjTypes()
        {
            if (!_bfc.CheckData(DatScope.OTp))
            {
                try
                {
                    var response = await _http.GetAsync("api/data/GetAllObjTypes");
                    if (response.IsSuccessStatusCode)
                    {
                        var lrs = await response.Content.ReadFromJsonAsync<IList<BFObjType>>();
                        await _bfc.UpdateLDt(DatScope.OTp, lrs);
                        return lrs;
                    }
                }
                catch (Exception)
                {
                    Console.WriteLine("BFDat:: Unexpected Exception fetching objtype data");
                }
            }
            else
            {
                return (IList<BFObjType>)_bfc.Get(DatScope.OTp);
            }
            return null;
        }
        #endregion

        #region BOTANIC-IDENT_METHODS
        /// <summary>
        /// The search text is appended to the route unchanged and the result is never cached, so
        /// each call goes to the server.
        /// </summary>
        public async Task<IEnumerable<Gmd>> GetAtGmde(string tx)
        {
            // Returns lists of repuested postal infos with name ~ tx
            try
            {
                var response = await _http.GetAsync("api/data/GmdATByNm" + tx);
                if (response.IsSuccessStatusCode)
                {
                    return await response.Content.ReadFromJsonAsync<IEnumerable<Gmd>>();
                }
            }
            catch (Exception)
            {
                Console.WriteLine("BFDat:: Unexpected error fetching postal data");
            }
            return null;
        }
        #endregion

        #region BOTANIC-FAMILY_METHODS
        /// <summary>
        /// This is the only request that goes to the "api/pdt" route. A body that deserializes to
        /// null is logged and ends in a null return, with the cache left unchanged.
        /// </summary>
        public async Task<IList<BFBFam>> GetBFamAll()
        {
            if (!_bfc.CheckData(DatScope.BotFam))
            {
                try
                {
                    var response = await _http.GetAsync("api/pdt/GetBotFam");
                    if (response.IsSuccessStatusCode)
                    {
                        var lrs = await response.Content.ReadFromJsonAsync<IList<BFBFam>>();
                        if (lrs != null)
                        {
                            _bfc.UpdateLDt(DatScope.BotFam, lrs);
                            return lrs;
                        }
                        else
                        {
                            Console.WriteLine("JSON_ERROR:: GetBFamAll");
                        }
                    }
                }
                catch (Exception)
                {
                    Console.WriteLine("BFDat:: Unexpected Exception fetching objtype data");
                }
            }
            else
            {
                return (IList<BFBFam>)_bfc.Get(DatScope.BotFam);
            }
            return null;
        }
        #endregion

        #region BOTANIC-TREE_METHODS
        /// <summary>
        /// Species lists are cached per category, and the category goes into the route as its
        /// integer value.
        /// </summary>
        public async Task<IList<BFArt>> GetSpeByKat(SPKat kt)
        {
            if (!_bfc.CheckData(DatScope.Spec, kt))
            {
                // Nach default Alphabetisch 
                try
                {
                    var response = await _http.GetAsync($"api/data/GetSpByKat{(int)kt}");
                    if (response.IsSuccessStatusCode)
                    {
                        var lrs = await response.Content.ReadFromJsonAsync<IList<BFArt>>();
                        if (lrs != null)
                        {
                            await _bfc.UpdateLDt(DatScope.Spec, lrs, kt);
                            // For categories below IndEx the fetched list is returned directly.
                            // From IndEx upward, the method returns what the cache gives for kt
                            // after the update, which may differ from the raw response.
                            return kt < SPKat.IndEx ? lrs : (IList<BFArt>)_bfc.Get(DatScope.Spec, kt);
                        }
                        else
                        {
                            Console.WriteLine("JSON_ERROR:: GetSpecByKat");
                        }
                    }
                }
                catch (Exception)
                {
                    Console.WriteLine("BFDat:: Unexpected Exception fetching Species data");
                }
            }
            else
            {
                // Liefere Artenliste der letzte Abfrage
                return (IList<BFArt>)_bfc.Get(DatScope.Spec, kt);
            }
            return null;
        }
        /// <summary>
        /// Cultivars are cached per species id, and that id is also appended to the route. A null
        /// body is logged and returns null.
        /// </summary>
        public async Task<IList<BFCtv>> GetSortenBySpe(string sid)
        {
            if (!_bfc.CheckData(DatScope.Ctv, sid))
            {
                try
                {
                    var response = await _http.GetAsync("api/data/GetCvBySp" + sid);
                    if (response.IsSuccessStatusCode)
                    {
                        var lrs = await response.Content.ReadFromJsonAsync<IList<BFCtv>>();
                        if (lrs != null)
                        {
                            _bfc.UpdateLDt(DatScope.Ctv, lrs, sid);
                            return lrs;
                        }
                        else
                        {
                            Console.WriteLine("JSON_ERROR:: GetSpecByKat");
                        }
                    }
                }
                catch (Exception)
                {
                    Console.WriteLine("BFDat:: Unexpected Exception fetching cultivar data");
                }
            }
            else
            {
                return (IList<BFCtv>)_bfc.Get(DatScope.Ctv, sid);
            }
            return null;
        }

        /// <summary>
        /// Custom species are never cached, so every call fetches again.
        /// </summary>
        public async Task<IList<BFArt>> GetCstSpecies()
        {
            try
            {
                var response = await _http.GetAsync("api/data/GetCstSpe");
                if (response.IsSuccessStatusCode)
                {
                    return await response.Content.ReadFromJsonAsync<IList<BFArt>>();
                }
            }
            catch (Exception)
            {
                Console.WriteLine("BFDat:: Unexpected Exception fetching custom species data");
            }
            return null;
        }

        /// <summary>
        /// Returns the server's version of the posted list, and the species cache is not updated.
        /// </summary>
        public async Task<IList<BFArt>> UpdCstSpecies(IList<BFArt> lst)
        {
            try
            {
                var response = await _http.PostAsJsonAsync("api/data/UpdCstSpe", lst);
                if (response.IsSuccessStatusCode)
                {
                    return await response.Content.ReadFromJsonAsync<IList<BFArt>>();
                }
            }
            catch (Exception)
            {
                Console.WriteLine("BFDat:: Unexpected Exception updating custom species data");
            }
            return null;
        }

        /// <summary>
        /// Custom cultivars are fetched on every call, and a non-success status returns null
        /// without a log line.
        /// </summary>
        public async Task<IList<BFCtv>> GetCstCtvs()
        {
            try
            {
                var response = await _http.GetAsync("api/data/GetCstCvs");
                if (response.IsSuccessStatusCode)
                {
                    return await response.Content.ReadFromJsonAsync<IList<BFCtv>>();
                }
            }
            catch (Exception)
            {
                Console.WriteLine("BFDat:: Unexpected Exception fetching custom cultivar data");
            }
            return null;
        }

        public async Task<IList<BFCtv>> UpdCstCtvs()
        {
            return null;
        }



        #endregion

        #region MSACH_KATEGORIEN_METHODS
        /// <summary>
        /// Holds the nmid of the last successful MSCat load and is null before any load. This lets
        /// one cached scope serve only the collection it was loaded for.
        /// </summary>
        private string msNmid;
        /// <summary>
        /// The cached MSCat data answers only a call with the nmid it was loaded for (msNmid).
        /// </summary>
        public async Task<IList<MSKat>> GetMSKat(string nmid)
        {
            // Fetches again when the cache is empty or the id has changed. After loading "A", a
            // call with "A" is served from the cache and a call with "B" fetches. Before the first
            // load, a null nmid matches the null field.
            if (!_bfc.CheckData(DatScope.MSCat) || nmid != msNmid)
            {
                try
                {
                    var response = await _http.GetAsync("api/data/GetMSColl" + nmid);
                    if (response.IsSuccessStatusCode)
                    {
                        var lrs = await response.Content.ReadFromJsonAsync<IList<MSKat>>();
                        if (lrs != null)
                        {
                            _bfc.UpdateLDt(DatScope.MSCat, lrs);
                            // The id is recorded only after a non-null result has been cached, so
                            // a failed fetch leaves the previous id and cache pairing in place.
                            msNmid = nmid;
                            return lrs;
                        }
                    }
                }
                catch (Exception)
                {
                    Console.WriteLine("BFDat:: Unexpected Exception fetching MsnCat data");
                }
            }
            else
            {
                return (IList<MSKat>)_bfc.Get(DatScope.MSCat);
            }
            return null;
        }
        #endregion
        #endregion

        #region SYSADM_CONFIG_METHODS
        #region WEBAPP_USER_METHODS
        /// <summary>
        /// User lists bypass the cache, so each call reflects the server's current state.
        /// </summary>
        public async Task<IList<WebUser>> GetWebUsers()
        {
            try
            {
                var response = await _http.GetAsync("api/data/GetWebUserAll");
                if (response.IsSuccessStatusCode)
                {
                    return await response.Content.ReadFromJsonAsync<IList<WebUser>>();
                }
                else
                {
                    Console.WriteLine("DATA_ERROR:: GetWebUsers");
                }
            }
            catch (Exception)
            {
                Console.WriteLine("ERR:: BFDatService:GetWebUsers");
            }
            return null;
        }
        /// <summary>
        /// Posts the user list and returns the server's version, without any caching.
        /// </summary>
        public async Task<IList<WebUser>> UpdWebUsers(IList<WebUser> ls)
        {
            try
            {
                var response = await _http.PostAsJsonAsync("api/data/UpdWebUser", ls);
                if (response.IsSuccessStatusCode)
                {
                    return await response.Content.ReadFromJsonAsync<IList<WebUser>>();
                }
            }
            catch (Exception)
            {
                Console.WriteLine("ERR:: BFDatService:GetWebUsers");
            }
            return null;
        }
        #endregion

        #region GIS_METHODS
        /// <summary>
        /// pt[0] is sent as px and pt[1] as py, so the array needs at least two elements. A shorter
        /// array throws inside the try and returns null.
        /// </summary>
        public async Task<FlaeGCl> GetBEVFlaeByPt(float[] pt)
        {
            try
            {
                // float.ToString follows the current culture. Where the decimal separator is a
                // comma, 16,37 prints as "16,37", and Replace turns it into "16.37" for the query.
                var response = await _http.GetAsync("api/data/GetBEVFlaeByPt?px=" + pt[0].ToString().Replace(',', '.') + "&py=" + pt[1].ToString().Replace(',', '.'));
                if (response.IsSuccessStatusCode)
                {
                    return await response.Content.ReadFromJsonAsync<FlaeGCl>();
                }
            }
            catch (Exception)
            {
                Console.WriteLine("BFDat::GetBEVFlae unexpected error");
            }
            return null;
        }
        /// <summary>
        /// Posts the area collection and returns the server's version of it.
        /// </summary>
        public async Task<FlaeGCl> UpdKFlae(FlaeGCl gc)
        {
            try
            {
                var response = await _http.PostAsJsonAsync("api/data/UpdFlGC", gc);
                if (response.IsSuccessStatusCode)
                {
                    return await response.Content.ReadFromJsonAsync<FlaeGCl>();
                }
            }
            catch (Exception)
            {
                Console.WriteLine("BFDat::UpdKFlae unexpected error");
            }
            return null;
        }


        /// <summary>
        /// Sends the fixed GetBFlAll route with no query string and reads the whole area collection
        /// from the response.
        /// </summary>
        public async Task<FlaeGCl> GetFlae(float[] tc, float[] bc)
        {
            try
            {
                var response = await _http.GetAsync("api/data/GetBFlAll");
                if (response.IsSuccessStatusCode)
                {
                    return await response.Content.ReadFromJsonAsync<FlaeGCl>();
                }
            }
            catch (Exception)
            {
                Console.WriteLine("BFDat::GetFlae unexpected error");
            }
            return null;
        }

        /// <summary>
        /// The request uses the fixed GetTrGC route with no query, and a non-success status is
        /// logged before null is returned.
        /// </summary>
        public async Task<TreeGCl> GetTreeGCl(float[] tp = null, float[] bp = null)
        {
            try
            {
                var response = await _http.GetAsync("api/data/GetTrGC");
                if (response.IsSuccessStatusCode)
                {
                    return await response.Content.ReadFromJsonAsync<TreeGCl>();
                }
                else
                {
                    Console.WriteLine("BFDat:: Unexpected error loading tree collection");
                }
            }
            catch (Exception)
            {
                Console.WriteLine("BFDat:: Unexpected error fetching TreeGCl");
            }
            return null;
        }

        /// <summary>
        /// Posts the tree collection and returns the collection the server sends back.
        /// </summary>
        public async Task<TreeGCl> UpdTreeGCl(TreeGCl cl)
        {
            try
            {
                var response = await _http.PostAsJsonAsync("api/data/UpdTrGC", cl);
                if (response.IsSuccessStatusCode)
                {
                    return await response.Content.ReadFromJsonAsync<TreeGCl>();
                }
            }
            catch (Exception)
            {
                Console.WriteLine("BFDat::UpdTree Unexpected Error");
            }
            return null;
        }
        /// <summary>
        /// sid and fopt go into the query as s and o. On success the raw response bytes come back
        /// boxed as object, so callers must cast the result to byte[].
        /// </summary>
        public async Task<object> ExpFl(string sid, int fopt)
        {
            try
            {
                var response = await _http.GetAsync("api/data/GetExpFl?s=" + sid + "&o=" + fopt);
                if (response.IsSuccessStatusCode)
                {
                    return await response.Content.ReadAsByteArrayAsync();
                }
            }
            catch (Exception)
            {
                Console.WriteLine("BFDat:: Unexpected Error on area export");
            }
            return null;
        }
        #endregion
        #endregion
    }
}

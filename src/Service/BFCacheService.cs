/*
 * Keeps an in-memory cache of lists handed in by callers, together with the time each part was
 * stored. The cached data covers contacts, objects, notes, calendar items, the Spec and Ctv lists,
 * and five reference lists. Callers ask CheckData or CheckCalData whether a part is still fresh,
 * store a new load with UpdateLDt or UpdateCalData, read it back with Get or GetCal, and patch it
 * with ItemUpdate or RemoveFromLocal. How long data stays fresh depends on Role, which SetRole
 * reads from the authentication state at construction and again on each authentication change. On
 * sign-out, SetRole clears the role, the options, the contact type stamps, and the object, note
 * and calendar data.
 */
using System.Security.Claims;
using Zalbezo.Shared;
using Zalbezo.Shared.BKat;
using Microsoft.AspNetCore.Components.Authorization;
using System.Linq;
using System.Net.Http.Json;
using System.Xml.Linq;
using Microsoft.JSInterop;
using static System.Net.Mime.MediaTypeNames;
using System.Net.Http.Headers;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Zalbezo.Client.Service
{
    /// <summary>
    /// All state lives in this instance, so every consumer that receives the same instance sees the
    /// same cached lists and stamps.
    /// </summary>
    public class BFCacheService : IBFCacheService
    {
        #region Data
        /// <summary>
        /// Holds contacts of every loaded type in one list; each BFCont's tp tells which type it
        /// is, and Get(Cts) filters on that.
        /// </summary>
        public IList<BFCont> lstCts { get; set; }
        protected List<BFObj> lstObj { get; set; }
        /// <summary>
        /// Holds the load time per object key. The key "\\" marks a load without keys. Otherwise a
        /// key is a whole id for roles starting with 'C' and only the first character of the id for
        /// other roles.
        /// </summary>
        protected Dictionary<string,DateTime> dcObj { get; set; }
        protected IList<MAKat> lstMAKat { get; set; }
        protected IList<BFUGroup> lstMAGroups { get; set; }
        protected List<BFNote> lstNts { get; set; }
        /// <summary>
        /// Every UpdateLDt call stamps its scope here, but only the one-argument CheckData reads
        /// it, for OTp, MAKat, MAGrp, MSCat and BotFam.
        /// </summary>
        Dictionary<DatScope, DateTime> dclt = new Dictionary<DatScope, DateTime>();
        /// <summary>
        /// Keyed by contact type. A null value means the type is tracked but not loaded yet; a time
        /// means when it was last loaded.
        /// </summary>
        Dictionary<BFCType, DateTime?> dcCt = new Dictionary<BFCType, DateTime?>();
        /// <summary>
        /// Holds the scope and time of the last calendar load. It keeps its default until
        /// UpdateCalData runs, so CheckCalData also requires lstCal to be non-null.
        /// </summary>
        KeyValuePair<BFTLScope, DateTime> dctCal;
        protected IList<BFObjType> lstOTp { get; set; }
        protected List<BFTLnItem> lstCal { get; set; }
        protected List<BFBFam> lstBFam { get; set; }

        //Hauptartikel nach Artikel Gruppe - inkl. Sortekatalog
        protected List<BFArt> lstSpec { get; set; }
        protected List<BFCtv> lstCtv { get; set; }
        protected List<MSKat> lstMsCat { get; set; }

        /// <summary>
        /// In ctid mode, notes are kept per contact id under separate stamps; in all mode, they are
        /// one set. This class never assigns it after initialization.
        /// </summary>
        protected LMode lmNts { get; set; } = LMode.ctid;
        //Ctid / last used - remember 3 ct ids
        protected Dictionary<string, DateTime> ctNts { get; set; } = new Dictionary<string, DateTime>();

        /// <summary>
        /// Holds the load time per SPKat category. The Unknown key stands for the whole list having
        /// been loaded in one go.
        /// </summary>
        protected Dictionary<SPKat, DateTime> dcSpec = new Dictionary<SPKat, DateTime>();
        /// <summary>
        /// Holds the load time per aid string for lstCtv; the key "0" stands for a load of the
        /// whole list.
        /// </summary>
        protected Dictionary<string, DateTime> dcSorte = new Dictionary<string, DateTime>();
        
        protected string? _crl { get; set; }
        public string? Role { get { return _crl; } }
        protected const Int32 CtSBMX = 3;

        /// <summary>
        /// Built from the "sop" claim when one is present, and reset to null on sign-out.
        /// </summary>
        public BFCSOpt? sOpt { get; set; }

        private readonly IJSRuntime _js;
        private readonly AuthenticationStateProvider _auth;

        
        #endregion
        /// <summary>
        /// Gives the freshness window in minutes for contacts, objects and calendar: 360 (six
        /// hours) while no role is set, 30 once a role is set.
        /// </summary>
        protected int ltHighPri {
            get {
                return (Role == null) ? (6 * 60) :  30; }
        }

        /// <summary>
        /// Gives the window for notes, Spec, Ctv and the reference lists: 720 minutes without a
        /// role, 120 with one. Both windows follow Role at the time of the check, so a sign-in also
        /// shortens the life of stamps set before it.
        /// </summary>
        protected int ltNormPri
        {
            get
            {
                return (Role == null) ? (12 * 60) : 120;
            }
        }

        /// <summary>
        /// SetRole is started here without being awaited, so Role and the dcCt registrations appear
        /// only once the authentication state has been read.
        /// </summary>
        public BFCacheService(AuthenticationStateProvider auth, IJSRuntime js)
        {
            
            lstCts = new List<BFCont>();
            _js= js;
            _auth= auth;
            auth.AuthenticationStateChanged += AuthStateChanged;
            SetRole(auth);
        }

        /// <summary>
        /// Runs on every authentication change. It reads the task only for the log line and
        /// re-reads the state through SetRole.
        /// </summary>
        private async void  AuthStateChanged(Task<AuthenticationState> task)
        {
            Console.WriteLine("AuthStateChanged "+ task.Result.User.IsInRole("CAdmin").ToString());
            SetRole(_auth); 
        }
        /// <summary>
        /// Derives the role and options from the current user. When the user has no claims, it
        /// instead wipes the per-user cache. It then registers contact types for signed-in roles.
        /// </summary>
        protected async Task SetRole( AuthenticationStateProvider auth)
        {
            AuthenticationState state = await auth.GetAuthenticationStateAsync();
            System.Security.Claims.ClaimsPrincipal user= state.User;

            if (user != null && user.Claims.Count() > 0)
            {

                // First throws InvalidOperationException when the user has claims but none of type
                // "role".
                _crl = user.Claims.First(p => p.Type == "role").Value;
                var hx= user.Claims.FirstOrDefault(p=>p.Type=="sop");
                if (hx != null)
                    sOpt = new BFCSOpt(Int32.Parse(hx.Value, System.Globalization.NumberStyles.HexNumber));



            }
            else
            {
                // Signed out: the role goes, and nothing loaded for the previous user is served
                // again.
                _crl = null;
                sOpt = null;
                dclt.Clear();
                dcCt.Clear();
                ctNts.Clear();
                lstCts = new List<BFCont>();
                lstObj = null;
                dcObj = null;
                lstNts = null;
                lstCal = null;
            }
            if (this._crl != null)
            {
                // Signed-in users register Customer and Private as tracked but not loaded. Roles
                // that start with 'C' also register Employee. The number of entries is what Get(Cts)
                // uses to tell the roles apart.
                this.dcCt.TryAdd(BFCType.Customer, null);
                this.dcCt.TryAdd(BFCType.Private, null);
                if (this._crl.StartsWith('C'))
                {
                    this.dcCt.TryAdd(BFCType.Employee, null);
                }

            }
            
            Console.WriteLine("BFC SetRole " + state .User.IsInRole("CAdmin").ToString());
            Console.WriteLine("BFCache service init for " + (this._crl ?? "Anonymous") );
        }

        /// <summary>
        /// Answers whether a reference list is cached and fresh. The list must be non-null and its
        /// dclt stamp must be within the window. Nts is passed to the two-argument overload with no
        /// contact id, and every other scope gives false.
        /// </summary>
        public bool CheckData(DatScope scp)
        {


            if ((scp == DatScope.OTp && lstOTp != null)
                || (scp == DatScope.MAKat && lstMAKat != null)
                || (scp == DatScope.MAGrp && lstMAGroups != null)
                || (scp == DatScope.MSCat && lstMsCat != null)
                || (scp == DatScope.BotFam && lstBFam != null)
                )
            {
                int lt = ((scp == DatScope.OTp) || (scp == DatScope.MAKat) || (scp == DatScope.MAGrp) || (scp == DatScope.MSCat) || (scp == DatScope.BotFam)) ? ltNormPri : ltHighPri;

                if (this.dclt.ContainsKey(scp))
                {
                    // For example, a list stamped at 10:00 while signed in stays fresh until
                    // 12:00, because 10:00 plus 120 minutes is later than any check before noon.
                    if (this.dclt[scp].AddMinutes(lt) > DateTime.Now)
                        return true;
                }
            }
            else if (scp == DatScope.Nts)
                return this.CheckData(DatScope.Nts, null);

            return false;
        }

        /// <summary>
        /// Checks freshness for parts that can be loaded in pieces. cot narrows the check to
        /// contact types, object keys, a contact id, an SPKat category or an aid, depending on scp.
        /// </summary>
        public bool CheckData(DatScope scp, object cot = null)
        {
            if (scp == DatScope.Cts)
            {
                // ctsm is true only when a non-empty type list is passed, so an empty list is
                // handled like null.
                var ctsm = cot != null && ((IList<BFCType>)cot).Count >= 1;
                if (dcCt.Count < 1)
                    return false;
                // Without types, every registered type must have a stamp inside ltHighPri. A
                // single null entry, meaning a type registered but never loaded, makes the answer
                // false.
                if (!ctsm && dcCt.All(p => (p.Value != null) && p.Value.Value.AddMinutes(ltHighPri) > DateTime.Now))
                    return true;
                else
                {
                    if (!ctsm)
                        return false;

                    var msk = (IList<BFCType>)cot;
                    bool all = false;
                    // Each requested type is read through the indexer, so a type that was never
                    // registered throws KeyNotFoundException. The loop stops at the first stale or
                    // unloaded type and returns false.
                    foreach (var t in msk)
                    {
                        if (msk.Count > 2 && t == BFCType.Employee ) //Clinik     pvt inc
                            all = dcCt[t] != null && dcCt[t]!.Value.AddMinutes(ltHighPri) > DateTime.Now;
                        else
                            all = dcCt[t] != null && dcCt[t]!.Value.AddMinutes(ltHighPri) > DateTime.Now;
                            
                        if (!all)
                            break;
                    }
                    return all;
                }


            }
            else if (scp == DatScope.Obj)
            {
                // A keyless load, stamped under "\\", answers a request with no keys while it is
                // inside ltHighPri.
                if ((cot == null || ((IList<string>)cot).Count < 1) && (dcObj != null) && (dcObj.ContainsKey("\\")) && (dcObj["\\"].AddMinutes(this.ltHighPri) > DateTime.Now))
                    return true;

                if (cot == null || dcObj == null)
                    { return false;}

                var msk = (IList<string>)cot;
                bool all = false;
                if (dcObj != null)
                {
                    foreach (var t in msk)
                    {
                        // The key is built the same way UpdateLDt builds it. For example, a role
                        // not starting with 'C' asking for "K12" checks key "K". An empty string
                        // in the list throws from First().
                        var cl = this._crl != null && this._crl.StartsWith("C");

                        var key = cl ? t : t.First().ToString();

                        all = dcObj.ContainsKey(key) && dcObj[key].AddMinutes(this.ltHighPri) > DateTime.Now;

                        if (!all)
                            break;
                    }
                }
                // An empty key list leaves all false, so only a fresh keyless load can satisfy a
                // request with no keys.
                return all;


            }
            else if (scp == DatScope.Nts)
            {
                // In all mode, only the empty-key stamp written by a full note load counts.
                if (cot == null && lmNts == LMode.all)
                {
                    if (ctNts.ContainsKey("") && (ctNts[""].AddMinutes(ltNormPri) > DateTime.Now))
                        return true;
                    else
                        return false;

                }
                else if (cot == null) return false;

                // In ctid mode, the given contact id must have its own stamp inside ltNormPri; a
                // full load's empty key never satisfies it.
                var ctid = (string)cot;
                if (ctNts.ContainsKey(ctid) && (ctNts[ctid].AddMinutes(ltNormPri) > DateTime.Now))
                    return true;

                return false;
            }
            else if (scp == DatScope.Spec)
            {
                // A null category and Unknown both ask about the whole list, which only an Unknown
                // stamp answers.
                if ((cot == null) || ((SPKat)cot == SPKat.Unknown))
                {
                    if (dcSpec.ContainsKey(SPKat.Unknown) && (dcSpec[SPKat.Unknown].AddMinutes(ltNormPri) > DateTime.Now))
                        return true;
                    else
                        return false;

                }

                var kat = (SPKat)cot;

                if (dcSpec.ContainsKey(kat) && (dcSpec[kat].AddMinutes(ltNormPri) > DateTime.Now))
                    return true;

                return false;
            }
            else if (scp == DatScope.Ctv)
            {
                // Convert.ToString lets callers pass a number or a string, and null becomes "0",
                // the whole-list key. For example, 17 and "17" both check key "17".
                var aid = (cot != null) ? Convert.ToString(cot) : "0";

                if (dcSorte.ContainsKey(aid) && (dcSorte[aid].AddMinutes(ltNormPri) > DateTime.Now))
                    return true;

                return false;
            }
            return false;
        }

        public bool CheckCalData(BFTLScope scp)
        {
            // A stored scope also covers every scope whose enum value is not greater than its own,
            // as long as the load is within ltHighPri.
            if ((lstCal != null) && (scp <= dctCal.Key) && (dctCal.Value.AddMinutes(ltHighPri) > DateTime.Now))
                return true;

            return false;
        }

        /// <summary>
        /// Stores a new load for scp. dlst is the data, and cto narrows it (contact types, object
        /// keys, contact id, category or aid) where the scope supports that. Each case casts dlst
        /// and cto to the exact types it names, so other types throw InvalidCastException. The
        /// method returns true whenever it completes.
        /// </summary>
        public async Task<bool> UpdateLDt(DatScope scp, object dlst, object? cto=null)
        {
            // Every scope is stamped here, even those whose freshness CheckData reads from their
            // own dictionaries.
            if (dclt.ContainsKey(scp))
                dclt[scp] = DateTime.Now;
            else
                dclt.Add(scp, DateTime.Now);

            switch (scp)
            {
                case DatScope.Cts:
                    var cok = (cto != null) ? ((IList<BFCType>)cto).Count : 0;
                    // When no types are registered (no role), a contact load registers all three
                    // types before stamping.
                    if (dcCt.Count < 1)
                    {
                        dcCt.Add(BFCType.Customer, null);
                        dcCt.Add(BFCType.Private, null);
                        dcCt.Add(BFCType.Employee, null);
                    }

                    // Without types, the list is replaced as a whole and every registered type is
                    // stamped.
                    if (cok < 1)
                    {
                        lstCts = (IList<BFCont>)dlst;
                        var ctr = dcCt.Select(p => p.Key).ToArray();

                        for (int i = 0; i < ctr.Count(); ++i)
                            dcCt[ctr[i]] = DateTime.Now;
                    }
                    else
                    {
                        var ctr= (IList<BFCType>)cto;
                        // A copy, so the list the caller gets back keeps only the requested types.
                        List<BFCont> l = ((IList<BFCont>)dlst).ToList();
                        // Requested types are stamped. Types not requested but already loaded keep
                        // their old contacts in the new list. A requested type that is not
                        // registered is stored but gets no stamp.
                        foreach(var t in dcCt)
                        {
                            if (ctr.Contains(t.Key))
                                dcCt[t.Key]=DateTime.Now;
                            else if (t.Value!=null)
                            {
                                l.AddRange(lstCts.Where(p => p.tp == t.Key));
                            }
                        }
                        lstCts = l;
                    }

                    break;
                case DatScope.Obj:
                    {
                        // Passing object keys merges a partial load; passing null replaces
                        // everything with a keyless load.
                        if (cto is not null)
                        {
                            var lak = (IList<string>)cto;
                            List<BFObj> ltn = (List<BFObj>)dlst;
                            var cl = this._crl != null && this._crl.StartsWith("C");

                            if (lstObj == null)
                            {
                                lstObj = new List<BFObj>();
                                dcObj = new Dictionary<string, DateTime>();
                            }
                            //Replace empty result
                            if (dcObj.ContainsKey("\\"))
                            {
                                // After a keyless load, the first keyed load discards every object
                                // and stamp and starts over with only the keyed data.
                                dcObj.Remove("\\");
                                dcObj.Clear();
                                lstObj.Clear();
                            }

                            foreach (var k in lak)
                            {
                                // For roles not starting with 'C', the key is only the first
                                // character, while the removal below compares the whole key with
                                // kid.
                                var au = cl ? k : k.First().ToString();

                                if (!dcObj.ContainsKey(au))
                                {
                                    dcObj.Add(au, DateTime.Now);
                                }
                                else
                                {
                                    dcObj.Remove(au);
                                    dcObj.Add(au, DateTime.Now);
                                    // When a key is reloaded, its old objects (kid equal to the key)
                                    // are dropped first so that AddRange below does not duplicate them.
                                    lstObj.RemoveAll(p => k.Equals(p.kid, StringComparison.CurrentCultureIgnoreCase));
                                }
                            }

                            // Every object in ltn is appended, whether or not its kid matches one
                            // of the requested keys.
                            lstObj.AddRange(ltn);
                        }
                        else
                        {
                            // Only the "\\" stamp remains afterwards, so a later CheckData with
                            // keys finds none of them and reports stale.
                            var lsto = (IList<BFObj>)dlst;

                            dcObj = new Dictionary<string, DateTime>();
                            dcObj.Add("\\", DateTime.Now);
                            lstObj = lsto.ToList();
                        }
                    }
                    break;
                case DatScope.Nts:
                    // A note load with a contact id in ctid mode adds that contact's notes beside
                    // the others; any other load goes to the else branch.
                    if (lmNts == LMode.ctid && cto != null)
                    {
                        var ctid = (string)cto;
                        if (lstNts == null)
                            lstNts = new List<BFNote>();

                        // A reload of the same contact first drops its notes and stamp, so the new
                        // batch does not duplicate them and the stamp is added afresh.
                        if (ctNts.ContainsKey(ctid))
                        {
                            ctNts.Remove(ctid);
                            foreach (var n in lstNts.Where(p => p.jid == ctid).ToList())
                            {
                                lstNts.Remove(n);
                            }
                        }

                        var nls = (IList<BFNote>)dlst;

                        for (int i = 0; i < nls.Count; ++i)
                        {
                            lstNts.Add(nls[i]);
                        }

                            var k = new KeyValuePair<string, DateTime>(ctid, DateTime.Now);
                        // Once CtSBMX (3) contact ids are stamped, the id enumerated first is
                        // dropped together with its notes before the new one is added. For
                        // example, with three ids stored, loading a fourth still leaves three.
                        if (ctNts.Count >= CtSBMX)
                        {
                            var ctk = ctNts.First().Key;
                            var ltn = lstNts.Where(p => p.jid == ctk).ToList();
                            for (int i = (ltn.Count - 1); i >= 0; --i)
                            {
                                lstNts.Remove(ltn[i]);
                            }
                            ctNts.Remove(ctk);
                        }
                        ctNts.Add(k.Key, k.Value);


                    }
                    else
                    {
                        // A load without a contact id replaces every note. The empty key "" stands
                        // for the whole set, and CheckData(Nts) tests that key when lmNts is all.
                        lstNts = ((IList<BFNote>)dlst).ToList();
                        ctNts.Clear();
                        ctNts.Add("", DateTime.Now);


                    }
                    break;
                case DatScope.Spec:
                    // A null category is treated as Unknown, which is a load of the whole list.
                    var ct = ((cto != null) ? (SPKat)cto : SPKat.Unknown);
                    if (ct == SPKat.Unknown)
                    {
                        // A whole-list load replaces lstSpec and keeps only the Unknown stamp.
                        dcSpec.Clear();
                        dcSpec.Add(ct, DateTime.Now);
                        this.lstSpec = (List<BFArt>)dlst;
                    }
                    else
                    {

                        if (lstSpec != null)
                        {
                            // Category c is stored in the high byte of apr, as c * 256. Bits that
                            // fall in the low byte never cause a removal. Example: category 2
                            // tests against mask 512. Species without apr come with category 1.
                            lstSpec.RemoveAll(p => ((p.apr & ((int)ct * 256)) > 0) || (!p.apr.HasValue && ct == SPKat.Follaceous));
                        }

                        // The category's old stamp is removed before counting, so its own slot
                        // starts false.
                        if (dcSpec.ContainsKey(ct))
                            dcSpec.Remove(ct);

                        // Each of the four slots becomes true when a category stamp mapped to it
                        // is still inside ltNormPri.
                        bool[] cha = new bool[4];
                        var n=0;
                        // The whole-catalogue stamp (Unknown) has no slot.
                        foreach (var so in dcSpec.Where(p => p.Key != SPKat.Unknown))
                        {
                            // Rare and Exotic go to slots 2 and 3; every other category goes to
                            // its value minus one. Any other category whose value is above 4 makes
                            // cha[n] go out of range and throws.
                            n = (so.Key == SPKat.Rare) ? 2 : ((so.Key == SPKat.Exotic) ? 3 : (int)so.Key -1);
                            if (so.Value.AddMinutes(ltNormPri) > DateTime.Now)
                                cha[n] = true;

                        }
                        // Counts the slots that hold a fresh stamp.
                        var msx = cha.Where(p => p).Count();

                        n=(ct == SPKat.Rare) ? 2 : ((ct == SPKat.Exotic) ? 3 : (int)ct -1);

                        // If the three other slots are fresh and this one is not, the per-category
                        // stamps collapse into one Unknown stamp. That stamp takes the oldest time
                        // among the remaining entries, so it expires with the stalest part.
                        // Otherwise the category gets its own stamp.
                        if (msx == 3 && !cha[n])
                        {
                            var txct = dcSpec.MinBy(p => p.Value).Value;
                            dcSpec.Clear();
                            dcSpec.Add(SPKat.Unknown, txct);
                        }
                        else
                            dcSpec.Add(ct, DateTime.Now);


                        if (lstSpec == null)
                        {
                            lstSpec = new List<BFArt>();
                        }

                        // The new category's rows are appended after its old rows were removed
                        // above.
                        lstSpec.AddRange((IList<BFArt>)dlst);
                    }
                    break;
                case DatScope.Ctv:

                    // A load for one aid replaces only that aid's rows and stamp. A load under "0"
                    // replaces the whole list and clears every other aid stamp.
                    var ctv = ((cto != null) ? Convert.ToString(cto) : "0");
                    if (ctv != "0")
                    {
                        if (this.lstCtv != null)
                        {
                            this.lstCtv.RemoveAll(p => p.aid == ctv);
                        }
                        else
                            lstCtv = new List<BFCtv>();
                        
                        lstCtv.AddRange((IList<BFCtv>)dlst);

                        dcSorte[ctv] = DateTime.Now;
                    }
                    else
                    {
                        lstCtv = ((IList<BFCtv>)dlst).ToList();
                        dcSorte.Clear();
                        dcSorte.Add(ctv, DateTime.Now);
                    }
                    break;
                // Each reference list is replaced outright; its freshness comes only from the dclt
                // stamp set at the top.
                case DatScope.OTp:
                    lstOTp = (IList<BFObjType>)dlst;
                    break;
                case DatScope.MAKat:
                  lstMAKat = (IList<MAKat>)dlst;

                    break;
                case DatScope.MAGrp:
                    lstMAGroups = (IList<BFUGroup>)dlst;
                    break;
                case DatScope.MSCat:
                        lstMsCat = (List<MSKat>)dlst;
                    
                    break;

                case DatScope.BotFam:
                        lstBFam = (List<BFBFam>)dlst;
                    break;




            }
            return true;
        }

        /// <summary>
        /// ToList stores a copy of dt, so later changes to the caller's list do not reach the
        /// cache. The scope and time are kept for CheckCalData.
        /// </summary>
        public async Task<bool> UpdateCalData(BFTLScope scp, IList<BFTLnItem> dt)

        {
            dctCal = new KeyValuePair<BFTLScope, DateTime>(scp, DateTime.Now);
            lstCal = dt.ToList();
            return true;
        }

        /// <summary>
        /// Drops entries from the local lists by id. Each branch expects dt to be a list of strings
        /// and skips its list while that list is null.
        /// </summary>
        public async Task RemoveFromLocal(DatScope sc, Object dt)
        {
            if (sc == DatScope.Cts)
            {
                if (lstCts != null)
                {
                    foreach (var lm in (IList<string>)dt)
                    {

                        // Turns the incoming id into the contact Id form. For example, "XK42"
                        // becomes "K-42", and the same sid then selects the contact's notes and
                        // objects.
                        var sid = lm.Substring(1, 1) + "-" + lm.Substring(2);
                        var cm = lstCts.FirstOrDefault(p => p.Id == sid);

                        if (cm != null)
                        {
                            if (lstNts != null)
                            {
                                lstNts.RemoveAll(p => p.jid == sid);
                            }
                            // Objects are removed only when the second character of the id is "K".
                            if (lstObj != null && (lm.Substring(1, 1) == "K"))
                            {
                            lstObj.RemoveAll(p => p.kid == sid);
                        }

                            lstCts.Remove(cm);
                        }
                    }

                }

            }
            else if (sc == DatScope.Nts)
            {
                if (lstNts != null)
                {
                    var ids = (IList<string>)dt;
                    // Notes are matched on Nid, objects on id and calendar items on Id.
                    lstNts.RemoveAll(p => ids.Contains(p.Nid));
                }

            }
            else if (sc == DatScope.Obj)
            {
                if (lstObj != null)
                {
                    var ids = (IList<string>)dt;
                    lstObj.RemoveAll(p => ids.Contains(p.id));
                }

            }
            else if (sc == DatScope.Cal)
            {
                if (lstCal != null)
                {
                    var ids = (IList<string>)dt;
                    lstCal.RemoveAll(p => ids.Contains(p.Id));
                }
            }
        }
        /// <summary>
        /// Returns one of the five reference lists as stored, or null for any other scope or a list
        /// not loaded yet.
        /// </summary>
        public object? Get(DatScope scp)
        {
            if(scp==DatScope.OTp)
            return lstOTp;
            else if (scp == DatScope.MAKat)
                return lstMAKat;
            else if (scp == DatScope.MAGrp)
                return lstMAGroups;
            else if (scp == DatScope.MSCat)
                return lstMsCat;
            else if (scp == DatScope.BotFam)
                return lstBFam;
            return null;
        }

        /// <summary>
        /// Reads a part of the cache, narrowed by cot where the scope supports it; unknown scopes
        /// return null.
        /// </summary>
        public object? Get(DatScope scp, object cot)
        {
            if (scp == DatScope.Nts && this.lstNts!=null)
            {
                // Returns a deferred LINQ query rather than a list, so it is evaluated on
                // enumeration and reflects later changes to lstNts. When lstNts is null, the call
                // falls through and returns null.
                return lstNts.Where(p => p.jid == (string)cot);
            }
            else if (scp == DatScope.Cts)
            {
                // Sums the enum values of the requested types. For example, Customer and Employee
                // give 1 + 4 = 5 under the values the mask below relies on.
                int ck = (cot != null) ? ((IList<BFCType>)cot).Count : 0;
                int mu = 0;
                if (ck >= 1)
                {
                    foreach (var u in ((IList<BFCType>)cot))
                        mu += (int)u;
                }
                // If no types are passed, the mask defaults to 3 (Customer and Private) when fewer
                // than three types are registered, and to 5 otherwise. The filter below only runs
                // when at least one type is passed, so this default never takes effect.
                mu = (mu < 1)? ((this.dcCt.Count < 3) ? 3 : 5) : mu;


                if (ck >= 1)
                {
                    // The mask is the sum of the enum values, so it only works as a bit mask while
                    // Customer, Private and Employee are 1, 2 and 4. A duplicated type in cot adds its
                    // value twice and changes the mask.
                    var filt = this.lstCts.Where(p => ((((mu & 1) == 1) && p.tp == BFCType.Customer)
                        || (((mu & 2) == 2) && p.tp == BFCType.Private)
                        || (((mu & 4) == 4) && p.tp == BFCType.Employee))).ToList();
                    return filt;
                }
                return this.lstCts;
            }

            else if (scp == DatScope.Obj)
            {
                
                    var cl = this._crl != null && this._crl.StartsWith("C");

                IList<string>? sl = (cot != null) ? (IList<string>)cot : null;

                // For roles starting with 'C', only objects whose kid is one of the keys are
                // returned, in a new list; other roles get the whole list.
                if (cot != null)
                    return cl ? this.lstObj.Where(p => p.kid != null && sl.Contains(p.kid)).ToList() : this.lstObj;

                return this.lstObj;

            }
            else if (scp == DatScope.Spec)
            {
                var ct = ((cot != null) ? (SPKat)cot : SPKat.Unknown);

                if (ct != SPKat.Unknown)
                {
                    // apr >> 8 reads the category back from the high byte. Rows at or below the
                    // requested category are kept, and rows without apr are always kept. For
                    // example, apr 0x0205 has category 2 and is kept for category 2 or higher.
                    return this.lstSpec.Where(p => (!p.apr.HasValue) || (p.apr.Value >> 8) <= (int)ct).ToList();
                }

                    return this.lstSpec;
                

            }
            else if (scp == DatScope.Ctv)
            {
                var aid = (cot != null) ? Convert.ToString(cot) : "0";
                if (aid != "0")
                {
                    // A specific aid returns a new list of its rows; "0" or null returns the whole
                    // stored list.
                    return this.lstCtv.Where(p => p.aid == aid).ToList();
                }

                return this.lstCtv;
            }

            return null;
        }

        /// <summary>
        /// Filters the cached calendar by period. It expects lstCal to have been loaded through
        /// UpdateCalData.
        /// </summary>
        public IList<BFTLnItem> GetCal(BFTLScope scp)
        {
            var tfrom = DateTime.Today;
            var tto = DateTime.Now;
            bool done = true;
            IList<BFTLnItem> fdt = null;

            switch (scp)
            {
                case BFTLScope.Ohne:
                    // Ohne keeps items that start today or later, or that end today or later.
                    fdt = lstCal.Where(p => (p.start.Value >= tfrom) || ((p.end.HasValue && p.end>= tfrom) )).ToList();
                    break;
                case BFTLScope.Quarter:
                    {
                        // Finds the first month of the current quarter. For example, in May (month
                        // 5): (5 + 2) / 3 = 2, 2 * 3 = 6, and 6 - 2 = 4, which is April, so tto
                        // becomes June 30.
                        var mt = (((DateTime.Today.Month + 2) / 3) * 3) - 2;
                        tfrom = new DateTime(DateTime.Now.Year, mt, 1);
                        tto = new DateTime(tfrom.Year, mt + 2, DateTime.DaysInMonth(tfrom.Year, mt + 2));
                    }
                    break;
                case BFTLScope.Year:
                    tfrom = new DateTime(DateTime.Now.Year, 1, 1);
                    tto = new DateTime(tfrom.Year, 12, 31);
                    break;
                default:
                    // Any other scope returns the whole cached list without filtering.
                    done = false;
                    break;
            }

            // Quarter and Year keep items that start on or after tfrom, or that end on or after
            // it.
            if (fdt == null && done)
                return lstCal.Where(p => (p.start.Value >= tfrom) || ((p.end.HasValue && p.end >= tfrom))).ToList();

            if (done)
                return fdt;
            else
                return lstCal;
        }


        /// <summary>
        /// Merges saved items into a cached list by id. Each incoming item replaces the cached item
        /// with the same id, or is appended. A replaced item moves to the end of the list. The
        /// target list must already be loaded.
        /// </summary>
        public void ItemUpdate(DatScope scp, Object dt)
        {
            if (scp == DatScope.Cal)
            {
                var itm = (IList<BFTLnItem>)dt;
                // Before the merge, every cached entry whose Id starts with "N" is removed. The
                // same step runs for contacts and objects.
                var nl = lstCal.Where(p => p.Id.StartsWith("N")).ToList();
                for(int d = nl.Count()-1; d >= 0 ;--d)
                    lstCal.Remove(nl[d]);
                



                foreach (var t in itm)
                {
                    var it = lstCal.FirstOrDefault(p => p.Id == t.Id);
                    if (it!=null)
                    { 
                        lstCal.Remove(it);
                        lstCal.Add(t);
                    }
                    else
                        lstCal.Add(t);
                }

            }

            else if (scp == DatScope.Cts)
            {
                var itm = (IList<BFCont>)dt;
                var nl = lstCts.Where(p => p.Id.StartsWith("N")).ToList();
                for (int d = nl.Count() - 1; d >= 0; --d)
                    lstCts.Remove(nl[d]);

                foreach (var t in itm)
                {
                    var it = lstCts.FirstOrDefault(p => p.Id == t.Id);
                    if (it != null)
                    {
                        lstCts.Remove(it);
                    }
                    lstCts.Add(t);
                }



            }
            else if (scp == DatScope.Obj)
            {
                var itm = (IList<BFObj>)dt;
                lstObj.RemoveAll(p=>p.id.StartsWith('N'));
                foreach (var t in itm)
                {
                    var it = lstObj.FirstOrDefault(p => p.id == t.id);
                    if (it != null)
                    {
                        lstObj.Remove(it);
                    }
                    lstObj.Add(t);
                }

            }
            else if (scp == DatScope.Nts)
            {
                // Notes are matched on Nid, and no "N" entries are removed first, unlike the other
                // scopes.
                var itm = (IList<BFNote>)dt;

                foreach (var t in itm)
                {
                    var it = lstNts.FirstOrDefault(p => p.Nid == t.Nid);
                    if (it != null)
                    {
                        lstNts.Remove(it);
                    }
                    lstNts.Add(t);
                }

            }
        }
    }
}

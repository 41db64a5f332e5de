/*
 * Drives the contact and object dialog of the BFCts component. Show opens the view through the
 * JavaScript runtime and sets the dialog and result modes. It then loads the contact list through
 * UpdateCtList or the object list through PreLoadObjs. OnMnItemClicked keeps the selection lists
 * and starts background loads of notes, and of objects for contacts whose id starts with K-.
 * OnHDNewClick builds a new item with its EditContext and ValidationMessageStore, OnHDEditClick
 * validates and saves it through the data service, and OnEditCancel clears that shared edit state.
 * Several loads run through Task.Run or unawaited calls, so lstCt, lstObj, lstNotes and lstMA can
 * change after the handler that started them has returned.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Security.Claims;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.JSInterop;
using Zalbezo.Shared;
using Zalbezo.Shared.BKat;


namespace Zalbezo.Client.Components
{
    public partial class BFCts : ComponentBase
    {

        /// <summary>
        /// Set to true by OnHDCheckClick before the map drop handler and OnDropDragClick run.
        /// </summary>
        protected bool resSel;

        protected bool bShow { get; set; } = false;
        /// <summary>
        /// View mode for the current Show call. curDlgMd keeps the last chosen mode and is null
        /// until Show first runs, so a later Show with a null imd falls back to it.
        /// </summary>
        protected CtDlgMd iDlgMd { get; set; } = CtDlgMd.ct;
        protected CtDlgMd? curDlgMd { get; set; } = null;
        protected bool exPg { get; set; } = false;


        /// <summary>
        /// When true, UpdateCtList and PreLoadObjs read the audit lists (GetCtsAud, GetObjAud)
        /// instead of the live ones. UpdateCtList turns it off again when the audit call returns
        /// null.
        /// </summary>
        protected bool ArchMD { get; set; } = false;
        protected bool sbArchMD { get; set; } = false;

        /// <summary>
        /// Result mode. Values below ResMd.pd keep the search text in Show and allow shift or
        /// context multi-selection in OnMnItemClicked; values from pd upward clear the search.
        /// </summary>
        protected ResMd iResMd { get; set; } = ResMd.no;


        protected bool showCtDlg { get; set; } = false;
        protected DlgCts _dlg { get; set; }
        protected RenderFragment dlgMsg { get; set; } = null;

        protected bool IsSubPg { get; set; } = false;

        /// <summary>
        /// Both loaders are switched on by Show. The contact one goes off when UpdateCtList ends,
        /// and the object one only when PreLoadObjs receives a non-null list.
        /// </summary>
        protected bool showCtLoader { get; set; } = true;
        protected bool showObjLoader { get; set; } = true;

        protected bool LookupOn { get; set; } = false;

        /// <summary>
        /// Replaced by UpdateCtList (sorted by Corp, else Name), by a successful contact save, and
        /// by the background employee load that Show starts in object mode.
        /// </summary>
        protected IList<BFCont> lstCt { get; set; }
        protected List<BFObj> lstObj { get; set; }
        protected IList<BFObjType> objTypes { get; set; }
        /// <summary>
        /// Contact whose objects are listed. It is set when a contact with a K- id is selected and
        /// cleared for other contacts and when Show opens the object view.
        /// </summary>
        protected BFCont ctFObj { get; set; } = null;

        /// <summary>
        /// Non-null while an item is being edited. OnHDNewClick does nothing while it is set, and
        /// OnHDCancelClick picks its script command from it.
        /// </summary>
        protected EditContext editCtx { get; set; } = null;
        protected ValidationMessageStore edMsg { get; set; } = null;
        protected object edItm { get; set; } = null;
        /// <summary>
        /// Bit flags of EDOpt, toggled with XOR in OnEdOptCheckChange and compared with EDOpt.Corp
        /// when a company contact is saved. Every new edit and every cancel resets it to 0.
        /// </summary>
        protected int edOpt { get; set; } = 0;
        /// <summary>
        /// One EditContext per person entry of a contact. While it is non-null, OnHDEditClick saves
        /// only the modified entries and skips the contact itself.
        /// </summary>
        protected List<EditContext> AspCtx { get; set; } = null;
        /// <summary>
        /// Contact tab index as OnHDNewClick reads it: 0 creates a contact, 1 starts a note edit, 2
        /// creates an object linked to the selected contact. obTab plays the same role in the
        /// object view for values 0 and 1.
        /// </summary>
        protected int ctTab { get; set; } = 0;
        protected int obTab { get; set; } = 0;
        protected IList<BFNote> lstNotes { get; set; } = null;
        protected string curNt { get; set; } = null;
        protected bool ntsLstAll { get; set; } = false;
        protected bool sbItmMD { get; set; } = false;
        protected NotesSub ntsCp { get; set; } = null;

        protected object lstH { get; set; }
        protected string hstSel { get; set; }
        /// <summary>
        /// Contacts of type Employee, reloaded by UpdMAList. It stays null until the first load
        /// returns.
        /// </summary>
        protected IList<BFCont> lstMA { get; set; } = null;

        protected IEnumerable<Gmd> gmBCl { get; set; } = null;
        protected IEnumerable<Gmd> gmRes { get; set; } = null;

        [Parameter] public EventCallback<BFCont> OnContactSel { get; set; }
        [Parameter] public EventCallback<BFCont> OnCtCalOpen { get; set; }

        protected int nGmdInp { get; set; } = 0;
        protected string gmIns { get; set; } = null;
        protected string plIns { get; set; } = null;

        [CascadingParameter]
        public ClaimsPrincipal? _cUsr { get; set; }

        /// <summary>
        /// Built from the hex value of the "sop" claim in Show. UpdateCtList reads its ucac flag to
        /// decide whether an admin sees hidden employee contacts.
        /// </summary>
        private BFCSOpt aopt { get; set; }


        /// <summary>
        /// imd picks the contact or object view, rsmd the result mode, and fmd an optional contact
        /// type filter. rtd marks a return to this view and asks to reopen item details when
        /// IsSubPg is set.
        /// </summary>
        public async Task Show(CtDlgMd? imd, ResMd? rsmd, IList<BFCType> fmd = null, bool rtd = false, int? kid = null)
        {
            bShow = true;
            showCtLoader = true;
            showObjLoader = true;
            sbItmMD = false;
            exPg = false;
            // The claim value is hex text. With "0x" prefixed it still parses in base 16, so for
            // example "1F" becomes 31.
            var cusr = _cUsr.Claims.FirstOrDefault(p => p.Type == "sop");
            if (cusr != null)
            {
                aopt = new BFCSOpt(Convert.ToInt32("0x" + cusr.Value, 16));
            }
            // An explicit imd wins, then the stored curDlgMd, then the contact view. Either way
            // curDlgMd ends equal to iDlgMd.
            iDlgMd = imd ?? curDlgMd ?? CtDlgMd.ct;
            if (imd != null)
            {
                curDlgMd = imd;
            }
            else
            {
                curDlgMd = iDlgMd;
            }
            var nrs = rsmd ?? ResMd.no;
            Console.WriteLine("BFCts->Show:: " + iDlgMd.ToString() + " - " + _cUsr.Identity.IsAuthenticated.ToString());
            // prv is set only when a result mode other than no is requested, and rtn only when rtd
            // is true; otherwise each member is null.
            var tspCh = new
            {
                prv = nrs != ResMd.no ? "bftimeln" : null,
                rtn = rtd ? "bfcts" : null,
            };
            // The script receives a .NET reference to this component so it can call back into it.
            // The view follows the mode chosen above, so a null imd opens the stored mode.
            await _jsRt.InvokeVoidAsync("bfmap.ToggleContentView", iDlgMd == CtDlgMd.ct ? "bfcts" : "bfobj", DotNetObjectReference.Create(this), tspCh);
            StateHasChanged();
            if (rtd && IsSubPg)
            {
                OnItemDetailsToggle(true);
            }
            // Leaving a result mode for a contact mode drops the filter of the previous mode. This
            // has to run before iResMd is overwritten, because the test reads the old value.
            if (nrs < ResMd.pd && iResMd != ResMd.no)
            {
                ctFilt = new List<BFCType>();
            }
            iResMd = nrs;
            // Contact modes keep an existing search and end the lookup only when the search text
            // is empty. Modes from pd upward always clear the search.
            if (nrs < ResMd.pd)
            { //cts
                if (curSearchTxt.Length < 1)
                {
                    LookupOn = false;
                }
            }
            else
            {
                curSearchTxt = "";
                LookupOn = false;
            }
            // An explicit filter replaces whatever the steps above left in ctFilt.
            if (fmd != null)
            {
                ctFilt = fmd.ToList();
            }
            // Set on the object branch so the final StateHasChanged is skipped; PreLoadObjs
            // renders by itself when its list arrives.
            var bnr = false;
            if (curDlgMd == CtDlgMd.ct)
            {
                await UpdateCtList(ctFilt);
            }
            else
            {
                // Not awaited, so the object list and its loader flag change after Show has moved
                // on.
                PreLoadObjs();
                ctFObj = null;
                bnr = true;
                // The company contact list is loaded in the background and its result is not
                // awaited. lstCt can still hold the previous list while the object view shows;
                // the result is dropped once the contact view has been chosen meanwhile.
                Task.Run(async () =>
                {
                    var lcm = await _dts.GetAllCts(new[] { BFCType.Employee });
                    if (curDlgMd == CtDlgMd.obj) lstCt = lcm;
                });
            }

            Console.WriteLine("cts dlg start md:: " + curDlgMd.ToString());
            // Only the contact branch, which awaited its load, renders here.
            if (!bnr)
            {
                StateHasChanged();
            }
            // Swiper refresh is fire-and-forget; Show does not wait for the script.
            _ = _jsRt.InvokeVoidAsync("bfapp.bfCt.refreshCtSwiper");
        }

        /// <summary>
        /// Runs after every render and sets olc regardless of firstRender.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            olc = '\\';
        }

        /// <summary>
        /// Loads the live list for flt, or the audit list in archive mode. A non-empty audit list
        /// clears the contact selection and the search, and a null audit list ends archive mode.
        /// </summary>
        protected async Task UpdateCtList(IList<BFCType> flt = null) {
            IEnumerable<BFCont> lst = null;
            if (!ArchMD)
            {
                lst = await _dts.GetAllCts(flt);
            }
            else
            {
                lst = await _dts.GetCtsAud();
                if (lst != null)
                {
                    if (lst.Count() > 0)
                    {
                        lstCtSel.Clear();
                        curSearchTxt = "";
                    }
                }
                else {
                    ArchMD = false;
                }
            }
            // bAdm is true only when the role, after its first character, equals "Admin" and
            // aopt.ucac is set. For example "xAdmin" compares "Admin".
            var cusr = _cUsr.Claims.FirstOrDefault(p => p.Type == "role");
            string urole = cusr != null ? cusr.Value : null;
            bool bAdm = false;
            if (cusr != null) {
                bAdm = urole.Substring(1) == "Admin" ? aopt.ucac : false;
            }
            if (lst != null)
            {
                // Non-employee contacts are always kept. Employee contacts with mak equal to 1 are
                // shown only to admins, so an employee with mak 1 disappears for other users while
                // one with mak null stays.
                lstCt = lst.Where(p => p.tp != BFCType.Employee || bAdm || !(p.mak != null && p.mak == 1)).OrderBy(p => p.Corp != null ? p.Corp : p.Name).ToList();
            }
            else
            {
                // On a null list, lstCt keeps its previous content.
                Console.WriteLine("ERROR:: unhandled error loading contact" + (ArchMD ? "-archive": "") + " list");
            }
            // The loader is turned off even when loading failed.
            showCtLoader = false;
            // The employee list refresh runs in the background and is not awaited.
            Task.Run(() =>
            {
                return UpdMAList();
            });
        }
        /// <summary>
        /// dpNotes flags the notes load and curNt drops the open note, so the first render here
        /// shows the loading state.
        /// </summary>
        protected async Task PreLoadNotes(string ctid) {
            dpNotes = true;
            curNt = null;
            StateHasChanged();
            var lst = await _dts.GetBFNotes(ctid);
            if (lst != null)
            {
                Console.WriteLine("NotesPreloader done " + ctid + " - " + lst.Count.ToString());
                // OrderBy on a bool puts false first, so notes with bit 1 of clc set and no dtDone
                // go last. Within each group the newest mdt comes first.
                lstNotes = lst.OrderBy(p => p.clc != null && ((p.clc & 1) > 0) && !p.dtDone.HasValue).ThenByDescending(p => p.mdt).ToList();
                // Called only after a new notes list has arrived.
                OnSubMdChange(null);
            }
            // Cleared even when the notes call returned null, which leaves the previous lstNotes
            // in place.
            dpNotes = false;
            StateHasChanged();
            Task.Run(() =>
            {
                return UpdMAList();
            });
        }
        /// <summary>
        /// With sid, only that contact's objects are read; Substring(2) drops its two-character
        /// prefix, so "K-12" queries "12".
        /// </summary>
        protected async Task PreLoadObjs(string sid = null) {
            // objTypes keeps its previous value when the type call returns null.
            var OTypes = await _dts.GetObjTypes();
            if (OTypes != null)
            {
                objTypes = OTypes;
            }
            var lst = ArchMD ? await _dts.GetObjAud() : await _dts.GetBFObj(sid != null ? new[] { sid.Substring(2) } : null);
            if (lst != null)
            {
                // The search applies only without sid. It matches case-insensitively on onm, or on
                // str when onm is null, so "pump" matches onm "Water Pump"; both branches sort by
                // onm, else str.
                lstObj = curSearchTxt.Length < 1 || sid != null ? lst.OrderBy(p => p.onm ?? p.str).ToList() : lst.Where(p => p.onm != null ? p.onm.ToLower().IndexOf(curSearchTxt.ToLower()) > -1 : p.str.ToLower().IndexOf(curSearchTxt.ToLower()) > -1).OrderBy(p => p.onm ?? p.str).ToList();
                showObjLoader = false;
                // Keeps only selected ids still in the list. If none remain, the first object is
                // selected, then notes for the last selected id load without being awaited.
                if (sid == null && lstObj.Count > 0)
                {
                    var fob = lstObj.FirstOrDefault();
                    if (lstObjSel.Count > 0)
                    {
                        lstObjSel.RemoveAll(p => !lstObj.Any(d => d.id == p));
                    }
                    if (lstObjSel.Count < 1 && fob != null)
                    {
                        lstObjSel.Add(fob.id);
                    }
                    Console.WriteLine("PreloadObj " + fob.id);
                    if (fob != null)
                    {
                        // Notes load for the selected object. The call is not awaited.
                        PreLoadNotes(lstObjSel.Last());
                    }
                }
                else
                {
                    // With sid, or when the list is empty, the object selection is cleared.
                    lstObjSel.Clear();
                }
                Console.WriteLine("Obj data updated " + lst.Count.ToString());
                StateHasChanged();
            }
            Task.Run(() =>
            {
                return UpdMAList();
            });
        }
        /// <summary>
        /// Renders only on the first successful load. Later refreshes replace lstMA without a
        /// render of their own.
        /// </summary>
        protected async Task UpdMAList() {
            var firstLoad = lstMA == null;
            lstMA = await _dts.GetAllCts(new[] { BFCType.Employee });
            if (firstLoad && lstMA != null)
            {
                StateHasChanged();
            }
        }
        /// <summary>
        /// brk is passed on to OnDropDragClick and, when true, also skips the script header press;
        /// OnHDCheckClick uses it that way.
        /// </summary>
        public async Task OnHDCancelClick(bool brk = false)
        {
            // The command is chosen before OnDropDragClick runs, so it reflects the edit state as it
            // was when the button was pressed.
            var cmd = editCtx != null ? "dismiss-edit" : AspCtx != null ? "close-edit" : "dlg-cts-close";
            await OnDropDragClick(brk);
            if (!brk)
            {
                await _jsRt.InvokeAsync<string>("bfapp.bfCt.HdBtnPress", cmd);
            }
        }
        /// <summary>
        /// Switching views cancels any edit before the new list loads, so no EditContext from the
        /// old view survives.
        /// </summary>
        public async Task OnChangeDlgMd(CtDlgMd md)
        {
            IsSubPg = false;
            curDlgMd = md;
            Console.WriteLine("lstobj " + (lstObj == null ? "" : lstObj.Count.ToString()));
            //unreg dropdown
            await OnEditCancel();
            // The contact view reloads with the current filter, and the object view reloads
            // without a contact id.
            if (md == CtDlgMd.ct) await UpdateCtList(ctFilt); else await PreLoadObjs();
            _ = _jsRt.InvokeVoidAsync("bfapp.bfCt.unregHdDropDown");
            StateHasChanged();
            _ = _jsRt.InvokeVoidAsync("bfapp.bfCt.refreshCtSwiper", md.ToString());
        }
        /// <summary>
        /// Rules for a type box: checking adds the type only if it is absent and fewer than two are
        /// chosen; otherwise the filter is cleared and res is set. For example, with two types
        /// chosen, checking a third clears all of them.
        /// </summary>
        public async Task OnCtFilterCheck(ChangeEventArgs e, BFCType? tp)
        { //null == all
            if (e.Value != null)
            {
                var isChk = (bool)e.Value;
                var res = false;
                if (tp != null)
                {
                    if (isChk)
                    {
                        if (!ctFilt.Contains((BFCType)tp) && ctFilt.Count < 2)
                        {
                            ctFilt.Add((BFCType)tp);
                        }
                        else
                        {
                            ctFilt.Clear();
                            res = true;
                        }
                    }
                    else if (ctFilt.Contains((BFCType)tp))
                    {
                        ctFilt.Remove((BFCType)tp);
                    }
                }
                else
                {
                    // The all box clears a non-empty filter. On an empty filter it only sets res
                    // to reset the boxes.
                    if (ctFilt.Count > 0)
                    {
                        ctFilt.Clear();
                    }
                    else
                    {
                        res = true;
                    }
                }
                await UpdateCtList(ctFilt);
                StateHasChanged();
                if (res)
                {
                    // Four values: only the first box stays checked after the filter was cleared
                    // through res.
                    await _jsRt.InvokeVoidAsync("bfapp.bfCt.updCtFltChk", new bool[] { true, false, false, false });
                }
            }
        }

        public async Task OnMnItemClicked(string sid, MouseEventArgs e, bool isCtx = false)
        {
            // Ids starting with O, or with N but not N-, are treated as objects.
            var isObj = sid.StartsWith("O") || (!sid.StartsWith("N-") && sid.StartsWith('N'));
            // While a main or sub edit is open, a click only calls GetIsModal and changes nothing.
            if (edMd != EdMds.no || sbeMd != EdMds.no)
            {
                GetIsModal();
                return;
            }
            var itmSel = isObj ? lstObjSel.Contains(sid) : lstCtSel.Contains(sid);
            var itsctt = isObj ? lstObjSel.Count : lstCtSel.Count;
            SelItmMd md = SelItmMd.Sg;
            // Multi mode needs shift or a context click, a contact result mode, and either another
            // item already selected or more than one selected. Shift-clicking the only selected
            // item stays single.
            if ((e.ShiftKey | isCtx) && iResMd < ResMd.pd)
            {
                if (itsctt > 0 && !itmSel || itsctt > 1)
                {
                    md = SelItmMd.Mlt;
                }
            }
            else
            {
                md = SelItmMd.Sg;
            }
            if (isObj)
            {
                objSelMd = md;
            }
            else
            {
                ctSelMd = md;
            }
            bool reload = true;
            if (md == SelItmMd.Sg)
            {
                // Clicking the id that is already the last selection does not reload, so tabs and
                // notes stay as they are.
                if (itsctt > 0)
                {
                    if (sid == (isObj ? lstObjSel.Last() : lstCtSel.Last()))
                    {
                        reload = false;
                    }
                }
                if (reload)
                {
                    if (isObj)
                    {
                        lstObjSel.Clear();
                        lstObjSel.Add(sid);
                    }
                    else
                    {
                        lstCtSel.Clear();
                        lstCtSel.Add(sid);
                    }
                    // In archive mode with no edit, the clicked id also becomes the history
                    // selection.
                    if (ArchMD && edMd == EdMds.no)
                    {
                        hstSel = sid;
                    }
                    if (!isObj)
                    {
                        // Contacts with a K- id load their objects in the background and become
                        // ctFObj; other contacts clear it.
                        if (sid.StartsWith("K-"))
                        {
                            Task.Run(() =>
                            {
                                return PreLoadObjs(sid);
                            });
                            ctFObj = lstCt.FirstOrDefault(p => p.Id == sid);
                        }
                        else
                        {
                            ctFObj = null;
                        }
                    }
                    Task.Run(() =>
                    {
                        return PreLoadNotes(sid);
                    });
                }
            }
            else
            {
                // In multi mode a click toggles membership. reload stays true, so the tabs still
                // reset below.
                if (itmSel)
                {
                    if (isObj)
                    {
                        lstObjSel.Remove(sid);
                    }
                    else
                    {
                        lstCtSel.Remove(sid);
                    }
                }
                else
                {
                    if (isObj)
                    {
                        lstObjSel.Add(sid);
                    }
                    else
                    {
                        lstCtSel.Add(sid);
                    }
                }
            }
            // The tab reset, swiper reset and note filter reset happen only when the click changed
            // what is shown.
            if (reload)
            {
                if (isObj)
                {
                    obTab = 0;
                }
                else
                {
                    ctTab = 0;
                }
                _ = _jsRt.InvokeVoidAsync("bfapp.bfCt.resetCtSwiper", 400);
                ntsLstAll = false;
                StateHasChanged();
            }
        }
        /// <summary>
        /// Acts only in multi mode. Here only an O prefix marks an object id.
        /// </summary>
        public async Task OnMnItemCheckChange(string sid, ChangeEventArgs e) {
            var isObj = sid.StartsWith('O');
            var md = isObj ? objSelMd : ctSelMd;
            if (md == SelItmMd.Mlt && e.Value != null && e.Value is bool)
            {
                bool ichk = (bool)e.Value;
                var itmSel = isObj ? lstObjSel.Contains(sid) : lstCtSel.Contains(sid);
                if (ichk && !itmSel)
                {
                    if (isObj)
                    {
                        lstObjSel.Add(sid);
                    }
                    else
                    {
                        lstCtSel.Add(sid);
                    }
                }
                else if (!ichk & itmSel)
                {
                    if (isObj)
                    {
                        lstObjSel.Remove(sid);
                    }
                    else
                    {
                        lstCtSel.Remove(sid);
                    }
                }
                // When fewer than two items stay selected, the list returns to single mode.
                if (!isObj && lstCtSel.Count < 2)
                {
                    ctSelMd = SelItmMd.Sg;
                }
                else if (isObj && lstObjSel.Count < 2)
                {
                    objSelMd = SelItmMd.Sg;
                }
                StateHasChanged();
            }
        }
        protected async Task OnObjItemClick(string ts)
        {
            // A new list object holding only ts replaces the selection when ts is not the last
            // selected id.
            if (lstObjSel.LastOrDefault() != ts)
            {
                lstObjSel = new List<string> { ts };
            }
        }
        protected async Task OnEdOptCheckChange(ChangeEventArgs e, EDOpt eo) {
            // XOR toggles one flag, so checking and unchecking the same option returns edOpt to
            // its prior value.
            edOpt ^= (int)eo;
            StateHasChanged();
        }

        public async Task OnNoteItemClick(int nid) {
            Console.WriteLine("Note clicked::: " + nid.ToString());
        }
        public async Task OnNotesFilterChange(bool ball) {
            ntsLstAll = ball;
            StateHasChanged();
        }
        public async Task OnHDCheckClick() {
            resSel = true;
            await _jsRt.InvokeVoidAsync("bfmap.OnMapDropClick", true);
            await OnDropDragClick(true);
        }
        /// <summary>
        /// Creates nothing while an edit is open. The tab index decides what is created.
        /// </summary>
        public async Task OnHDNewClick() {
            if (curDlgMd == CtDlgMd.ct && editCtx == null)
            {
                if (ctTab < 1)
                {
                    // New ids start with N, which OnHDEditClick checks for new contacts.
                    Guid g = Guid.NewGuid();
                    edItm = new BFCont
                    {
                        Id = "N" + g.ToString(),
                        tp = BFCType.Private,
                        asp = new List<BFCAPers>(),
                    };
                    // An empty but non-null list, so OnHDEditClick takes the person entry path and
                    // treats the new contact as having no sub-edits.
                    AspCtx = new List<EditContext>(((BFCont)edItm).asp.Count);
                    editCtx = new EditContext(edItm);
                    edMsg = new ValidationMessageStore(editCtx);
                    edOpt = 0;
                    edMd = EdMds.nw;
                    ctTab = 0;
                    OnItemDetailsToggle(true);
                }
                else if (ctTab == 1)
                {
                    ntsCp?.OnEditStart();
                }
                else if (ctTab == 2)
                {
                    // Resolves the last selected contact, or null when the list or the selection
                    // is missing or empty. kid then takes its id without the two-character prefix.
                    var SelCt = lstCt != null ? lstCtSel != null ? lstCtSel.Count > 0 ? lstCt.FirstOrDefault(p => p.Id == lstCtSel.Last()) : null : null : null;
                    edItm = new BFObj()
                    {
                        id = "N" + Guid.NewGuid().ToString(),
                        itp = 1,
                        kid = SelCt != null ? SelCt.Id.Substring(2) : null,
                    };
                    editCtx = new EditContext(edItm);
                    edMsg = new ValidationMessageStore(editCtx);
                    edMd = EdMds.nw;
                    edOpt = 0;
                }
            }
            else if (curDlgMd == CtDlgMd.obj && editCtx == null)
            {
                // In the object view tab 0 creates an object with an empty str and tab 1 starts a
                // note edit.
                if (obTab < 1)
                {
                    Guid g = Guid.NewGuid();
                    edItm = new BFObj
                    {
                        id = "N" + g.ToString(),
                        str = "",
                    };
                    edOpt = 0;
                    editCtx = new EditContext(edItm);
                    edMsg = new ValidationMessageStore(editCtx);
                    edMd = EdMds.nw;
                    ctTab = 0;
                    OnItemDetailsToggle(true);
                }
                else if (obTab == 1)
                {
                    ntsCp?.OnEditStart();
                }
            }
            StateHasChanged();
        }
        protected async Task OnHDEditClick()
        {
            // A new contact with no person sub-edits does nothing. On the contact's object tab
            // edItm is an object, which is saved by the object branch below.
            if (curDlgMd == CtDlgMd.ct && edItm is BFCont nc && nc.Id.StartsWith('N') && (AspCtx == null || AspCtx.Count < 1))
            {
            }
            else
            {
                if (editCtx != null)
                {
                    // The id of the last selected contact or object, which the save copies onto
                    // the model.
                    var itmId = edItm is BFCont ? lstCtSel.LastOrDefault() : lstObjSel.LastOrDefault();
                    if (edItm is BFCont)
                    {
                        if (AspCtx != null)
                        {
                            var anyModified = false;
                            // Saves each modified person entry and wraps the returned model in a
                            // fresh context. A null result stops the loop, so later entries are
                            // not saved.
                            for (var i = 0; i < AspCtx.Count; i++)
                            {
                                var ctx = AspCtx[i];
                                if (ctx.IsModified())
                                {
                                    anyModified = true;
                                    var Ret = await _dts.UpdCtAsp((BFCAPers)ctx.Model);
                                    if (Ret != null)
                                    {
                                        Console.WriteLine("ChkPers OK " + Ret.Id + "::" + Ret.sid + " " + ((long)Ret.pct).ToString("X4"));
                                        AspCtx[i] = new EditContext(Ret);
                                    }
                                    else
                                    {
                                        break;
                                    }
                                }
                            }
                            // The edit closes only if something was saved or attempted. The method
                            // returns either way, so the contact itself is not saved here.
                            if (anyModified)
                            {
                                await OnEditCancel();
                            }
                            return;
                        }
                        else if (ntsCp != null)
                        {
                            ntsCp.OnEditMemo(editCtx);
                            return;
                        }
                        else
                        {
                            // Validate runs first so messages show even when the model is
                            // unmodified.
                            editCtx.Validate();
                            if (editCtx.IsModified() && editCtx.Validate())
                            {
                                ((BFCont)editCtx.Model).Id = itmId;
                                // For company contacts the checked option sets mak to 0, otherwise
                                // null; edOpt is reset after that test.
                                if (((BFCont)editCtx.Model).tp == BFCType.Employee)
                                {
                                    ((BFCont)editCtx.Model).mak = edOpt == (int)EDOpt.Corp ? 0 : null;
                                }
                                edOpt = 0;
                                // A non-empty result replaces lstCt as returned, without the sort
                                // UpdateCtList applies.
                                var iNCnt = await _dts.UpdateCts(new List<BFCont> { (BFCont)editCtx.Model });
                                if (iNCnt != null && iNCnt.Count() > 0)
                                {
                                    Console.WriteLine("Cnt upd " + iNCnt.Count().ToString());
                                    lstCt = iNCnt;
                                    await OnEditCancel();
                                    if (lstCtSel.Count > 0)
                                    {
                                        // With a single selection this resolves to single mode on
                                        // the already selected id, so it only sets ctSelMd without
                                        // reloading notes.
                                        await OnMnItemClicked(lstCtSel.Last(), new MouseEventArgs(), true);
                                    }
                                    StateHasChanged();
                                    _jsRt.InvokeVoidAsync("bfapp.bfCt.resetCtSwiper", 400);
                                    // Shows the update alert without reading the list again.
                                    SetLatestCt(false);
                                }
                                else
                                {
                                    edMsg.Add(editCtx.Field(nameof(BFCont.Corp)), "Edit failed");
                                }
                            }
                            else
                            {
                                // Reached when the model is unmodified or invalid. Manual checks
                                // then decide which messages to show.
                                edMsg.Clear();
                                var isok = true;
                                // Private contacts need a first and a last name of 1 to 254
                                // characters.
                                if (((BFCont)editCtx.Model).tp == BFCType.Private && ((((BFCont)editCtx.Model).FirstName == null
                                        || ((BFCont)editCtx.Model).FirstName.Length < 1
                                        || ((BFCont)editCtx.Model).FirstName.Length > 254)
                                    || (((BFCont)editCtx.Model).LastName == null
                                        || ((BFCont)editCtx.Model).LastName.Length < 1
                                        || ((BFCont)editCtx.Model).LastName.Length > 254)))
                                {
                                    edMsg.Add(editCtx.Field(nameof(BFCont.Name)), "Incomplete fields (first or last name)");
                                    isok = false;
                                }
                                // Corp is checked for every contact type: com.NoE must be false
                                // and the length at most 254.
                                if (com.NoE(((BFCont)editCtx.Model).Corp) || ((BFCont)editCtx.Model).Corp.Length > 254)
                                {
                                    edMsg.Add(editCtx.Field(nameof(BFCont.Corp)), "Incorrect name length");
                                    isok = false;
                                }
                                // The context is notified only when the manual checks pass.
                                if (isok)
                                {
                                    editCtx.NotifyValidationStateChanged();
                                }
                            }
                        }
                    }
                    else if (edItm is BFObj)
                    {
                        if (ntsCp != null)
                        {
                            ntsCp.OnEditMemo(editCtx);
                            return;
                        }
                        editCtx.Validate();
                        if (editCtx.IsModified() && editCtx.Validate())
                        {
                            // A new object keeps its own id; an edited one takes the selected id.
                            if (edMd != EdMds.nw) ((BFObj)editCtx.Model).id = itmId;
                            // A null result stays null through ?. and leads to the failure
                            // message.
                            var iNOb = (await _dts.UpdateBFObjs(new List<BFObj> { (BFObj)editCtx.Model }))?.ToList();
                            if (iNOb != null)
                            {
                                Console.WriteLine("Obj upd " + iNOb.ToString());
                                lstObj = iNOb;
                                await OnEditCancel();
                                StateHasChanged();
                                _jsRt.InvokeVoidAsync("bfapp.bfCt.resetCtSwiper", 400);
                            }
                            else
                            {
                                edMsg.Add(editCtx.Field(nameof(BFObj.str)), "Edit failed");
                            }
                        }
                        else
                        {
                            edMsg.Clear();
                            var isok = true;
                            // Same limits for the object's str: com.NoE must be false and at most
                            // 254 characters.
                            if (com.NoE(((BFObj)editCtx.Model).str) || ((BFObj)editCtx.Model).str.Length > 254)
                            {
                                edMsg.Add(editCtx.Field(nameof(BFObj.str)), "Incorrect type name length");
                                isok = false;
                            }
                            if (isok)
                            {
                                editCtx.NotifyValidationStateChanged();
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Clears all edit state in one place. Pass updSt false when the caller renders afterwards.
        /// </summary>
        protected async Task OnEditCancel(bool updSt = true) {
            editCtx = null;
            edMsg = null;
            if (AspCtx != null)
            {
                AspCtx.Clear();
            }
            AspCtx = null;
            edOpt = 0;
            edItm = null;
            edMd = EdMds.no;
            sbeMd = EdMds.no;
            if (updSt)
            {
                StateHasChanged();
            }
        }
        /// <summary>
        /// Reports the saved contact; reload reads the contact list again first.
        /// </summary>
        protected async Task SetLatestCt(bool reload)
        {
            // Reload reapplies the current contact filter before the alert is shown.
            if (reload) await UpdateCtList(ctFilt);
            _ = Alert?.Show(DlgAlert.MsgType.CtMsgUpdOk001, 3000);
        }

    }
}

/*
 * Partial Blazor component that holds the timeline view's state and keeps a script-drawn timeline
 * in step with it through interop calls. Show makes the view visible, sets or clears the preset
 * contact filter, waits for the cascaded user, then loads groups before items, because UpdateTLine
 * sends nothing while lstGrp is null. Editing runs through shared flags: OnEditStart or
 * OnHDNewClick/OnNewItem fill curItem, its EditContext and the mode flags, and OnEditCancel or
 * OnItemDelConfirmed clear them and tell the script. Item ids carry an "N-" prefix on the C# side
 * while an item is new, and GetCurJsID strips it before any id goes to the script.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;
using System.Security.Claims;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.WebAssembly.Authentication;
using Microsoft.JSInterop;
using Zalbezo.Shared;
using Zalbezo.Shared.BKat;

namespace Zalbezo.Client.Components
{
    public partial class BFTimeLine : ComponentBase
    {

        /// <summary>
        /// True while the timeline view is shown. Show sets it, and Hide clears it unless called
        /// with dropOnly.
        /// </summary>
        protected bool ShowD
        {
            get;
            set;
        }
        /// <summary>
        /// Passed to _dts.GetBFCalData by UpdateTLine to choose which items are loaded.
        /// </summary>
        protected BFTLScope tlScope
        {
            get;
            set;
        }
        protected SelModes selMd
        {
            get;
            set;
        }
        /// <summary>
        /// With IsNewMd, marks an open item or group edit; most handlers check either flag and
        /// refuse, or cancel the edit first.
        /// </summary>
        protected bool IsEditMd
        {
            get;
            set;
        }
        public bool IsNewMd
        {
            get;
            protected set;
        }
        /// <summary>
        /// Show clears this flag and, if it was set, fits the timeline after loading when no items
        /// are selected.
        /// </summary>
        protected bool IsArchMd
        {
            get;
            set;
        }

        public bool IsVisible
        {
            get
            {
                return ShowD;
            }
        }

        /// <summary>
        /// When false, UpdateTLine sends only groups that own a loaded item, plus G0.
        /// </summary>
        protected bool GrpShowAll
        {
            get;
            set;
        }
        /// <summary>
        /// False while an item is being edited and during a return into an edit; set back to true
        /// when the edit ends.
        /// </summary>
        protected bool CanLookup
        {
            get;
            set;
        }
        protected bool LookupOn
        {
            get;
            set;
        }
        protected string? CurSearch
        {
            get;
            set;
        }
        protected bool IsUpd
        {
            get;
            set;
        }
        /// <summary>
        /// Contact shown on the item being edited; restored from the stored item on cancel.
        /// </summary>
        protected BFCont selCt
        {
            get;
            set;
        }
        /// <summary>
        /// Contact preset by Show: it filters items when UseCtFilter is on, and OnNewItem gives it
        /// to new items.
        /// </summary>
        protected BFCont preCt
        {
            get;
            set;
        }
        protected bool UseCtFilter
        {
            get;
            set;
        }
        protected DlgAlert Alert
        {
            get;
            set;
        }
        protected EditContext edContext
        {
            get;
            set;
        }
        /// <summary>
        /// Replaced with a new dictionary for each edit and cleared by OnEditCancel.
        /// </summary>
        protected Dictionary<string,bool> valFields
        {
            get;
            set;
        }
        protected bool EdOkState
        {
            get;
            set;
        }
        protected BFUGroup curGroup
        {
            get;
            set;
        }
        [Parameter]
        public EventCallback<int> OnSelectContact
        {
            get;
            set;
        }
        protected List<short> lstIco
        {
            get;
            set;
        }
        protected SPGMD subPgMD
        {
            get;
            set;
        }
        /// <summary>
        /// Full result of the last load, kept unfiltered even when the contact filter is on; edit,
        /// cancel and delete look up items here by Id.
        /// </summary>
        protected IList<BFTLnItem> lstItm
        {
            get;
            set;
        }
        protected IList<BFTLnItem> lstHst
        {
            get;
            set;
        }
        /// <summary>
        /// Built by UpdateGroupsData in the order G0, then groups sorted by nsrt, then one group
        /// per employee.
        /// </summary>
        protected IList<BFUGroup> lstGrp
        {
            get;
            set;
        }
        [CascadingParameter]
        public ClaimsPrincipal _cUsr
        {
            get;
            set;
        }

        async public Task Show(BFCont cCt = null)
        {
            Console.WriteLine("bfTimeLn::Show ed: " + IsEditMd.ToString() + " nw: " + IsNewMd.ToString() + " id: " + (curItem != null ? curItem.Id : "[NoItem]"));

            if (cCt != null)
            {
                Console.WriteLine("Should filter for CT:: " + cCt.Id);
            }
                        
            // Back from picking a contact for the item being edited: the drawn timeline is kept.
            var drawn = ShowD && (IsEditMd || IsNewMd);
            // A return into an edit keeps lookup off, so the contact lookup is offered only on a
            // fresh open.
            ShowD = true;
            CanLookup = !drawn;

            // A passed contact becomes the filter and drops any selection. Without one, a fresh
            // open forgets the old preset, but a return into an edit keeps it.
            if (cCt != null)
            {
                preCt = cCt;
                selMd = SelModes.noSel;
                lstSel.Clear();
            }
            else if (!drawn)
            {
                preCt = null;
            }
            UseCtFilter = preCt != null;

            // The archive flag is read before it is cleared, so the fit further down still knows
            // the view came from archive mode.
            var fit = IsArchMd;
            IsArchMd = false;
            StateHasChanged();

            // dnRef is created once and reused, so every later call hands the script the same
            // reference.
            await _js.InvokeVoidAsync("bfmap.ToggleContentView", "bftimeln", dnRef ??= DotNetObjectReference.Create(this), cCt != null ? "bfcts" : null);
            // A return into an edit stops here without reloading, so the items already drawn, with
            // the unsaved edit, stay as they are.
            if (drawn) return;

            // Waits up to 30 × 40 ms, about 1.2 s, for the cascaded user to arrive.
            for (int cc = 0; _cUsr == null && cc < 30; cc++)
            {
                await Task.Delay(40);
            }

            if (_cUsr == null)
            {
                Console.WriteLine("ERR: not authenticated");
                return;
            }

            // Groups must load first, since UpdateTLine returns false without drawing while lstGrp
            // is null.
            await UpdateGroupsData();
            await UpdateTLine();

            // The icon list is fetched only once per component instance.
            if (lstIco == null)
            {
                lstIco = await _js.InvokeAsync<List<short>>("bfcal.GetBFCIcons");
            }

            // A kept selection is drawn selected again; otherwise a view coming from archive mode
            // is fitted.
            if (lstSel.Count > 0)
            {
                await _js.InvokeVoidAsync("bfcal.SelectItems", lstSel);
            }
            else if (fit)
            {
                _js.InvokeVoidAsync("bfcal.Fit");
            }

            Console.WriteLine("init timeline done");
        }

        // The one reference the script calls back through, made on the first Show.
        private DotNetObjectReference<BFTimeLine> dnRef;

        protected BFCont selUsr
        {
            get;
            set;
        }

        protected IList<BFCont>? lstCt
        {
            get;
            set;
        }

        protected string ctFilt
        {
            get;
            set;
        }


        /// <summary>
        /// Leaves lstGrp unchanged when either fetch returns null.
        /// </summary>
        protected async Task UpdateGroupsData()
            {
            IList<BFCont> lco = await 
            _dts.GetAllCts(new BFCType[] { BFCType.Employee});
            IList<BFUGroup> lgr = await _dts.GetMAGroups();

            if (lco != null && lgr != null)
            {
                var gx = new List<BFUGroup>();
                // G0 always comes first, so items without a group have a row.
                gx.Add(new BFUGroup()
                    {
                    id = "G0",
                    nsrt="ung",
                    gname="allgemein",
                    gact = true
                    }
               );

                gx.AddRange(lgr.OrderBy(p=>p.nsrt));

                // Each corporate employee becomes a group whose id is "M" plus the contact Id
                // minus its first two characters, so Id "XY42" gives "M42". The name is built from
                // Anr, Name and VName, so "07", "A", "B" gives "07 A, B", and a null Anr or VName
                // is left out.
                gx.AddRange(
                    lco.Where(p=>p.IsCorp == true && p.tp == BFCType.Employee)
                    .Select(p=>new BFUGroup()
                    {
                        id="M" + p.Id.Substring(2),
                        nsrt = p.nsrt,
                        gact = true,
                        gname = (p.Anr != null ? p.Anr + " " : "") + p.Name + (p.VName != null ? ", " + p.VName : "")
                    })
                );

                lstGrp = gx;
            }
        }

        /// <summary>
        /// lsAlt, when given, is drawn instead of fetched data. Returns false and draws nothing if
        /// the items or lstGrp are null.
        /// </summary>
        protected async Task<bool> UpdateTLine(IList<BFTLnItem> lsAlt = null)
        {

            IList<BFTLnItem> rs = (lsAlt != null) ? lsAlt : await _dts.GetBFCalData(tlScope);
            if (rs != null && lstGrp != null)
            {
                IEnumerable<BFUGroup> lgd = !GrpShowAll ?
                lstGrp.Where(p => rs.Any(d => d.group == p.id) || p.id == "G0")
                : lstGrp;

                // Groups are sorted by id here, not by nsrt, so the script receives the "G" ids
                // before the "M" ids.
                var grs = lgd.OrderBy(p => p.id).ToList();

                // With the filter on, only items whose ctid equals the preset contact's Id are
                // drawn.
                IList<BFTLnItem> itm = !UseCtFilter ? rs :  rs.Where(p=>p.ctid == preCt.Id).ToList();
                IList<BFCont> clst = new List<BFCont>();

                // Contacts are fetched only if some item has one. CAdmin and CUser roles get
                // Customer and Private contacts, other users only Private, and an item whose
                // contact is not in that list is drawn with an empty contact line.
                if (itm.Any(p => p.ctid != null))
                {
                    var canSeeAll = _cUsr.IsInRole("CAdmin") || _cUsr.IsInRole("CUser");
                    clst = await _dts.GetAllCts(canSeeAll ?
                        new BFCType[] { BFCType.Customer, BFCType.Private } :
                        new BFCType[] { BFCType.Private });
                    }

                    lstItm = rs;

                // Each item goes to the script as id, HTML content, CSS classes, item type, start,
                // end and group; each group goes as id, HTML label, name and classes, with "
                // disabled" added when gact is false.
                await _js.InvokeVoidAsync("bfapp.CreateTimeLn",
                    itm.Select(p => new {
                    id = p.Id,
                    cont = FmtItmContent((p.stxt == null ? "[Kein Titel]" : p.stxt), p.ctid != null ? clst.FirstOrDefault(d => d.Id == p.ctid) : null),
                    classNames = FmtItmClass(p.ctp, p.pri),
                    type = GetItmType(p.ctp),
                    start = p.start.Value,
                    end = p.end,
                    group = p.group}
                    ),
                    grs.Select(
                    p => new { id = p.id,
                    cont = FmtGrpCont(p.nsrt),
                    nam = p.gname,
                    classNames = FmtGrpClass(p.id) + (p.gact ? "" : " disabled")
                    }
                    ));
                return true;
            }
            return false;
        }


        /// <summary>
        /// dropOnly cancels an open edit and keeps the view shown; otherwise the view is hidden and
        /// any edit is left as it is.
        /// </summary>
        public void Hide(bool dropOnly=false)
        {
            if (dropOnly)
            {
                if (IsNewMd || IsEditMd)
                {
                    OnEditCancel(IsNewMd);
                }
            }
            else
            {
                ShowD = false;
            }
            StateHasChanged();
        }

        protected TLZoomOptions curZoomSel
        {
            get;
            set;
        }
        protected int curPg
        {
            get;
            set;
        }

        /// <summary>
        /// Remembers the chosen zoom so the page can show it, and passes it to the script.
        /// </summary>
        protected async Task OnTLZoomSelClick(TLZoomOptions zo)
        {
            curZoomSel = zo;
            await _js.InvokeVoidAsync("bfcal.ZoomTo", curZoomSel);
            StateHasChanged();
        }

        /// <summary>
        /// Cancel works in order of priority: it leaves a group edit, then an item edit, then
        /// archive mode, and only when none is open does it clear a group selection and call the
        /// map drop handler.
        /// </summary>
        protected async Task OnHDCancelClick()
        {
            if (selMd == SelModes.grpSel)
            {
                if (IsEditMd || IsNewMd)
                {
                    OnGroupEditCancel();
                    return;
                }
            }

            if (IsEditMd || IsNewMd)
            {
                OnEditCancel(IsNewMd);
            }
            else if (IsArchMd)
            {
                OnHistModeToggle();
            }
            else
            {
                if (selMd == SelModes.grpSel)
                {
                    selMd = SelModes.noSel;
                }
                await _js.InvokeVoidAsync("bfmap.OnMapDropClick");
                return;
            }

        }

        /// <summary>
        /// For a new item the values come from curItem itself; for an existing one they come from
        /// the stored copy in lstItm, which the edit never changed. jsRem is passed on to the
        /// script's cancel call.
        /// </summary>
        protected async Task OnEditCancel(bool jsRem = true)
        {
            var itm = IsNewMd ? curItem.ToTLItem() : lstItm?.FirstOrDefault(p => p.Id == curItem.Id);
            Console.WriteLine("itm " + itm.start.ToString() + " " + itm.pri.ToString());

            string cid = GetCurJsID();

            if (IsEditMd && !IsNewMd)
            {
                if (itm.ctid == null)
                {
                    selCt = null;
                }
                else
                {
                    await UpdateSelContact(itm.ctid);
                }

                lstSel.Clear();
                lstSel.Add(cid);

                // A missing group counts as G0; an "M" group is an employee group, so its user is
                // selected again.
                string sug = itm.group != null ? itm.group : "G0";
                if (sug.StartsWith('M'))
                {
                    UpdateSelUser(sug);
                }
                else
                {
                    selUsr = null;
                }
                IsEditMd = false;

                // Redraws the script item from the stored values, which undoes any change shown
                // while editing.
                await _js.InvokeVoidAsync("bfcal.UpdateItem",
                    new { id = cid,
                    cont = FmtItmContent((itm.stxt == null ? "[Kein Titel]" : itm.stxt), selCt),
                    classNames = FmtItmClass(itm.ctp, itm.pri),
                    type = GetItmType(itm.ctp),
                    start = itm.start,
                    end = itm.end,
                    group = itm.group }
                    );
            }
            else if (IsNewMd)
            {
                // A new item has nothing to restore, so both mode flags and the selection are
                // cleared.
                IsEditMd = IsNewMd = false;
                selMd = SelModes.noSel;
                lstSel.Clear();
            }

            // Both paths end here: the script leaves edit mode, and the shared edit state is
            // reset.
            await _js.InvokeVoidAsync("bfcal.OnEditCancel", new { id = cid }, jsRem, null, !GrpShowAll);
            UseSmallCards = false;
            edContext = null;
            valFields.Clear();
            curItem = null;
            EdOkState = false;
            CanLookup = true;
            StateHasChanged();
        }

        /// <summary>
        /// Packs ic above a four-bit ct: ct 2, ic 5 gives (5 &lt;&lt; 4) | 2 = 82. ct above 15
        /// would spill into the ic bits, and an ic of 2048 or more makes the packed value pass
        /// 32767, so Convert.ToInt16 throws OverflowException.
        /// </summary>
        protected static short GetClCD(short ct, short ic)
        {
            return Convert.ToInt16((ic << 4) | ct);
        }
        /// <summary>
        /// Returns null when nothing is being edited. A new item's Id is "N-" plus a Guid, and the
        /// script knows it by the Guid alone, so the prefix is cut off.
        /// </summary>
        protected string GetCurJsID()
        {
            if (curItem == null)
            {
                return null;
            }
            return IsNewMd ? curItem.Id.Substring(2) : curItem.Id;
        }

        protected async Task OnCtFilterToggle()
        {
            UseCtFilter = !UseCtFilter;
            UpdateTLine();
        }

        /// <summary>
        /// The label is HTML-encoded before it goes into the markup.
        /// </summary>
        protected static string FmtGrpCont(string ctx)
        {
            return "<i></i><div>" + WebUtility.HtmlEncode(ctx) + "</div>";
        }

        /// <summary>
        /// G0 gets "tl-grp-none", any id not starting with "G" (the employee "M" groups) gets
        /// "tl-grp-usr", and every other id gets "tl-grp".
        /// </summary>
        protected static string FmtGrpClass(string gid)
        {
            return gid == "G0" ? "tl-grp-none" : (!gid.StartsWith('G') ? "tl-grp-usr" : "tl-grp");
        }

        /// <summary>
        /// The upper bits of tp pick an icon class and the low three bits of pri a priority class:
        /// tp 82 with pri 3 gives st 5 and tt 3, so "tl-prio-high bfi-5". With st 0 the icon part
        /// is empty and TrimEnd leaves "tl-default" or the priority class alone; st 300 gives
        /// "bic-12c".
        /// </summary>
        protected static string FmtItmClass(int tp, int pri)
        {
            var st = (tp >> 4);
            var tt = (pri & 7);
            var pc = tt == 1 ? "prio-low" : (tt == 2 ? "prio-med" : (tt == 3 ? "prio-high" : "default"));

            return ("tl-" + pc + " " + (st > 0 ? (st <= 256 ? "bfi-" : "bic-") + Convert.ToString(st, 16) : "")).TrimEnd();
        }

        /// <summary>
        /// Only the low four bits count: 82 has low bits 2, so it is drawn as "background". Every
        /// value not listed becomes "box".
        /// </summary>
        protected static string GetItmType(short ctp)
        {
            int tp = ctp & 0xF;
            switch (tp)
            {
                case 3:
                    return "marker";
                case 2:
                    return "background";
                case 1:
                    return "range";
                default:
                    return "box";
            }
        }

        /// <summary>
        /// Both the contact line ("Anr Name") and the text are HTML-encoded; without a contact the
        /// first line is empty.
        /// </summary>
        public static String FmtItmContent(string tx, BFCont ct = null)
        {
            var ctt = ct != null ? ct.Anr + " " + ct.Name : "";
            return "<div><i></i><div><div>" + WebUtility.HtmlEncode(ctt) + "</div><div>" + WebUtility.HtmlEncode(tx) + "</div></div></div>";
        }

        /// <summary>
        /// Callable from the script. With inw set, the text is replaced by TLSDe[0].
        /// </summary>
        [JSInvokable]
        public string FmtItemContent(string tx, bool inw=false)
        {
            return FmtItmContent(inw ? TLSDe[0] : tx, null);
        }

        /// <summary>
        /// The returned task is discarded, so the method returns before the script has finished.
        /// </summary>
        protected async Task ToggleShowGroups()
        {
            _ = _js.InvokeVoidAsync("bfcal.HideShowGroups");
            return;
        }
        /// <summary>
        /// Ignored while an edit is open. After redrawing, any selection is drawn selected again.
        /// </summary>
        protected async Task ToggleAllGroups()
        {
            if (IsEditMd || IsNewMd)
            {
                return;
            }
            GrpShowAll = !GrpShowAll;
            await UpdateTLine();
            if (lstSel.Count > 0)
            {
                _ = _js.InvokeVoidAsync("bfcal.SelectItems", lstSel);
            }
        }

        protected void OnEditStart()
        {
            if (selMd == SelModes.itmSel)
            {
                // Edits a field-by-field copy of the first selected item, so lstItm keeps the
                // stored values that OnEditCancel restores from.
                var si = lstItm?.First(p => p.Id == lstSel[0]);

                Console.WriteLine("EDIT:: " + lstSel[0]);
                curItem = new BFTLnItemEx()
                {
                    Id = si.Id,
                    ctid = si.ctid,
                    ctp = si.ctp,
                    start = si.start,
                    end = si.end,
                    pri = si.pri,
                    stxt = si.stxt,
                    exTxt = si.exTxt,
                    group = si.group
                };

                if (curItem.start.HasValue)
                {
                    curItem.tms = new TimeOnly(curItem.start.Value.Hour, curItem.start.Value.Minute);
                }
                if (curItem.end.HasValue)
                {
                    TimeSpan dif = curItem.end.Value - curItem.start.Value;
                    // For all-day items tme holds the length, not the end time, and the days part
                    // is dropped: 08:00 to 10:30 the next day is 26:30, stored as 02:30.
                    if ((curItem.pri & (short)EvPrio.allday) > 0)
                    {
                        curItem.tme = new TimeOnly(dif.Hours, dif.Minutes);
                    }
                    else
                    {
                        curItem.tme = new TimeOnly(curItem.end.Value.Hour, curItem.end.Value.Minute);
                    }
                }

                // The second minf entry is decoded as a date. The audit history is fetched in the
                // background, and a render is requested when it arrives.
                if (si.minf != null)
                {
                    curItem.mdt = DateFromS64(si.minf[1]);
                    Task.Run(async () =>
                    {
                        lstHst = await _dts.GetCalAud(si.Id);
                        StateHasChanged();
                    });
                }

                edContext = new EditContext(curItem);
                valFields = new Dictionary<string, bool>();
                lstHst = null;
                IsEditMd = true;
                IsNewMd = false;
                // An item that already has a title opens on its content, and one without a title
                // opens on the topic.
                edMd = curItem.stxt?.Length > 0 ? EDModes.eContent : EDModes.eTopic;
                lstSel.Clear();
                EdOkState = true;
                UseSmallCards = true;
                CanLookup = false;
                _ = _js.InvokeVoidAsync("bfcal.SetEditItem", curItem.Id);
            }
            else if (selMd == SelModes.grpSel && curGroup != null)
            {
                // The member list is copied into a new list, so editing it does not change the
                // list of the group that was selected.
                curGroup = new BFUGroup()
                {
                    id = curGroup.id,
                    nsrt = curGroup.nsrt,
                    gname = curGroup.gname,
                    gtxt = curGroup.gtxt,
                    usr = curGroup.usr == null ? new List<string>() : curGroup.usr.ToList<string>(),
                    gact = curGroup.gact
                };
                IsEditMd = true;
                edMd = EDModes.eTopic;
                CanLookup = false;
            }
            StateHasChanged();
        }

        protected async Task OnHDNewClick()
        {
            // Only one edit may be open at a time; a second request shows an alert for 2400 ms.
            if (IsNewMd || IsEditMd)
            {
                Alert.Show(DlgAlert.MsgType.tlmsg002, 2400);
                return;
            }

            // The script returns the date to create the new item at, and nothing happens when it
            // returns none.
            var dt = await _js.InvokeAsync<DateTime?>("bfcal.GetCurDt");
            if (dt.HasValue)
            {
                var nov = dt.Value.ToLocalTime();
                var nid = Guid.NewGuid();

                var glst = lstGrp?.Where(p=>p.id == "G0");

                // The script draws the item in G0 under the bare Guid with the placeholder title,
                // while the C# item gets the "N-" prefix that GetCurJsID later strips.
                _ = _js.InvokeVoidAsync("bfcal.AddNewItem", new { id = nid, group = "G0", cont = FmtItemContent(TLSDe[0], true), start = nov }, glst);

                OnNewItem(new BFTLnItemEx()
                {
                    Id = "N-" + nid.ToString(),
                    group="G0",
                    start = nov,
                    tms = new TimeOnly(nov.Hour, nov.Minute)
                });

            }
        }

        /// <summary>
        /// Opens a new item on the date step. When fjs is set and the group is an employee group,
        /// that user is selected and the group input is turned off.
        /// </summary>
        protected void OnNewItem(BFTLnItemEx nci, bool fjs = false)
        {
            edMd = EDModes.eDate;
            curItem = nci;
            edContext = new EditContext(curItem);
            valFields = new Dictionary<string, bool>();
            string itx = curItem.group != null ? curItem.group : "G0";

            if (fjs && itx.StartsWith('M'))
            {
                UpdateSelUser(curItem.group);
                InpGroupMD = false;
            }
            else
            {
                InpGroupMD = true;
            }
            UseSmallCards = true;
            IsNewMd = true;
            CanLookup = false;
            selMd = SelModes.itmSel;
            // EdOkState is raised only after a 100 ms delay, on a background task that then asks
            // for a render.
            Task.Run( async () =>
            {
                await Task.Delay(100);
                EdOkState = true;
                StateHasChanged();
            });
            // A new item takes the preset contact, or none.
            selCt = preCt;
            curItem.ctid = preCt?.Id;

            StateHasChanged();
        }

        protected async Task OnHDDelClick()
        {
            // Switches the edit panel to its delete-confirmation mode.
            edMd = EDModes.Del;
            StateHasChanged();
        }
        /// <summary>
        /// The Base64 string is decoded, and its first eight bytes are read as an Int64 in machine
        /// byte order and passed to DateTime.FromBinary. Bad Base64, or fewer than eight bytes,
        /// throws.
        /// </summary>
        protected static DateTime DateFromS64(string st)
        {
            return DateTime.FromBinary(BitConverter.ToInt64(Convert.FromBase64String(st), 0));
        }

        protected async Task OnItemDelConfirmed()
        {
            Console.WriteLine("Item del confirmed by user");
            // Only an item that is already stored is sent for deletion; a new item matches nothing
            // in lstItm and is skipped.
            var delItm = lstItm.Where(p=>p.Id == curItem.Id);

            if (!IsNewMd && delItm.Count()>0)
            {
                // A null result shows an alert for 4200 ms and leaves the edit open. Otherwise the
                // first returned id is passed to the script's cancel call, with removal set only
                // when an id came back.
                var rs = await _dts.DelCalItems(delItm);
                if (rs != null)
                {
                    var did = rs.FirstOrDefault();
                    _ = _js.InvokeVoidAsync("bfcal.OnEditCancel", new { id = did }, did != null, null);

                    lstSel.Clear();
                    selMd = SelModes.noSel;
                    edContext = null;
                    curItem = null;
                    IsEditMd = false;
                    CanLookup = true;
                    UseSmallCards = false;
                    StateHasChanged();
                }
                else
                {
                    Alert?.Show(DlgAlert.MsgType.tlmsg009, 4200);
                }
            }

        }
    }

}

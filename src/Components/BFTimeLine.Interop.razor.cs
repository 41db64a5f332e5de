/*
 * Connects the BFTimeLine component to the browser scripts. Methods marked JSInvokable are called
 * back by the timeline script when items are created, moved, removed or selected, or when a group
 * is chosen. Other methods call script functions such as bfcal.ChangeItemOpc or
 * bfmap.ToggleContentView. The callbacks update shared selection state (lstSel, selMd, selCt,
 * selUsr, curGroup and curItem) and then call StateHasChanged so the markup follows. Contacts and
 * employees come from the injected data service through GetAllCts. Helpers compare items, format
 * durations and turn 12-hour time strings into HH:mm.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using Zalbezo.Shared;
using Zalbezo.Shared.BKat;
using System.Net.Http.Json;
using System.Linq;
using System.Security.Authentication;
using System.Security.Claims;
using static Zalbezo.Client.Components.DlgAlert;

namespace Zalbezo.Client.Components
{
    public partial class BFTimeLine
    {

        /// <summary>
        /// Data service used here only for GetAllCts, which supplies contacts and employees.
        /// </summary>
        [Inject]
        private IBFDatService _dts { get; set; }

        /// <summary>
        /// Script runtime for the bfcal and bfmap calls made in this class.
        /// </summary>
        [Inject]
        private IJSRuntime _js { get; set; }

        protected enum TLSE {
            icnw,
            inot
        }

        protected enum SelModes {
            noSel,
            itmSel,
            grpSel
        }
        public enum TLZoomOptions {
            Today,
            ThisWeek,
            SameWeek,
            SameMonth,
            SameYear
        }
        protected enum EDModes {
            eNone,
            eCt,
            eDate,
            eTopic,
            eUser,
            eObj,
            Inf,
            Del,
            /// <summary>
            /// eContent has the same value as eNone, so a comparison cannot tell the two modes
            /// apart.
            /// </summary>
            eContent = eNone
        }
        protected enum EField {
            pri,
            typ,
            stx,
            ico,
            dts,
            dte,
            ct
        }
        /// <summary>
        /// Each zoom option maps to an icon class and a label. ThisWeek and SameWeek share the same
        /// pair.
        /// </summary>
        protected Dictionary<TLZoomOptions, string[]> zopts { get; } = new Dictionary<TLZoomOptions, string[]>()
        {
            { TLZoomOptions.Today ,new string[]{ "bi-calendar-date", "Heute" } },
            { TLZoomOptions.ThisWeek , new string[] { "bi-calendar-week", "Woche"}},
            { TLZoomOptions.SameWeek , new string[] { "bi-calendar-week", "Woche"}},
            { TLZoomOptions.SameMonth , new string[] { "bi-calendar-month", "Monat"}},
            { TLZoomOptions.SameYear , new string[] { "bi-calendar4", "Jahr"}}
        };
        protected static readonly string[] TLSDe = new string[] { "[Neuer Termin]", "[Kein Titel]" };
        /// <summary>
        /// Timeline item with extra fields for editing. The extra fields do not survive ToTLItem.
        /// </summary>
        public class BFTLnItemEx:BFTLnItem
        {
            public DateTime? oSt { get; set; }
            public string? sct { get; set; }
            public TimeOnly? tms { get; set; }
            public TimeOnly? tme { get; set; }
            public DateTime? mdt { get; set; }
            /// <summary>
            /// -1 is the starting value, before any type is assigned.
            /// </summary>
            public short otp { get; set; } = -1;
            public BFCont? mus { get; set; }
            /// <summary>
            /// Copies only the nine base members listed into a new BFTLnItem. oSt, sct, tms, tme,
            /// mdt, otp and mus are dropped.
            /// </summary>
            public BFTLnItem ToTLItem()
            {
                return new BFTLnItem() {
                    Id = Id,
                    ctid=ctid,
                    ctp=ctp,
                    start=start,
                    end=end,
                    group=group,
                    stxt=stxt,
                    exTxt=exTxt,
                    pri=pri
                };
            }
        }

        protected EDModes edMd { get; set; } = EDModes.eDate;
        protected enum SPGMD { opt, hst };
        protected List<string> lstSel { get; set; } = new List<string>();
        protected bool InpGroupMD { get; set; } = true;
        protected string InpGroupCl { get; set; } = "";
        protected bool UseSmallCards { get; set; } = true;
        protected int ItmOpc { get; set; } = 1;
        /// <summary>
        /// Replaces the selection with the one clicked history id. It leaves selMd unchanged and
        /// does not re-render.
        /// </summary>
        protected async Task OnItemHistClick(string sid)
        {
            lstSel.Clear();
            lstSel.Add(sid);
        }
        /// <summary>
        /// Returns one flag per field group: 0 title, 1 start or end, 2 group, 3 contact, 4 extra
        /// text, 5 priority, 6 contact type. A null old item gives all false. ni must be non-null
        /// whenever to is.
        /// </summary>
        protected static bool[] GetItemChanges(BFTLnItem to, BFTLnItem ni)
        {
            bool[] rv = new bool[7] { false, false, false, false, false ,false ,false };
            if (to == null) return rv;
            if (to.stxt != ni.stxt) rv[0] = true;
            if (to.start != ni.start || to.end!=ni.end) rv[1] = true;
            if (to.group != ni.group) rv[2] = true;
            if (to.ctid != ni.ctid) rv[3] = true;
            if (to.exTxt != ni.exTxt) rv[4] = true;
            if (to.pri != ni.pri) rv[5] = true;
            if (to.ctp != ni.ctp) rv[6] = true;
            return rv;
        }
        /// <summary>
        /// In history sub-page mode, Back toggles history mode off. Otherwise it returns to page 0.
        /// </summary>
        protected async Task OnSPgBackClick()
        {
            if (subPgMD == SPGMD.hst) OnHistModeToggle();
            else
            {
                curPg = 0;
                StateHasChanged();
            }
        }
        protected async Task UpdateSelContact(string? ctid = null)
        {
            System.Console.WriteLine("UPdateSelCt "+ (ctid !=null ? ctid : lstSel[0]));
            
            // With no id given, the contact of the first selected item is used. An item that is
            // not in lstItm gives no contact.
            var cti = (ctid == null && lstSel.Count > 0 )? (lstItm?.FirstOrDefault(p => p.Id == lstSel[0]))?.ctid : ctid;
            if (cti != null)
            {
                System.Console.WriteLine("itm "+cti);
                // Only ids containing a hyphen are looked up. "M-12" splits into two parts and is
                // searched, while an id without a hyphen falls through and clears selCt.
                var cspl = cti.Split('-');
                if (cspl.Length > 1)
                {
                    // A null filter is passed, so the search runs over the list of every contact
                    // type rather than only employees.
                    var clst = await _dts.GetAllCts(null);
                    selCt = clst?.FirstOrDefault(p => p.Id == cti);
                    System.Console.WriteLine("selCT "+ selCt?.Id);
                    StateHasChanged();
                    return;
                }
            }
            // This path clears selCt without calling StateHasChanged, so the caller's render has
            // to show the change.
            selCt = null;
        }
        public async Task UpdateItemCt(string sid, bool showDlg = false)
        {
            // dnRef is created on first use through ??= and reused afterwards, so the script
            // always holds the same object reference.
            if (showDlg) await _js.InvokeVoidAsync("bfmap.ToggleContentView", "bftimeln", dnRef ??= DotNetObjectReference.Create(this), new { del = true });
            System.Console.WriteLine("BFTimeLn::UpdateSelContact");
            // The contact change is applied only while an item is being edited or created.
            // Otherwise only the optional dialog toggle happens.
            if (IsEditMd || IsNewMd)
            {
                if (curItem != null && sid != null)
                {
                    // selCt comes from the cached lstCt. If lstCt has not been loaded, selCt
                    // becomes null while ctid is still set.
                    selCt = lstCt?.FirstOrDefault(p => p.Id == sid);
                    curItem.ctid = sid;
                    OnEdItemChange(EField.ct);
                    StateHasChanged();
                }
            }
        }

        protected async Task UpdateSelUser(string mgid)
        {
            // Group ids carry the letter M directly before the number, and contact ids use "M-".
            // For example, "M42" is looked up as "M-42". If nothing matches, selUsr keeps its
            // previous value.
            BFCont usr = (await _dts.GetAllCts(new List<BFCType>() { BFCType.Employee })).FirstOrDefault(p => p.Id == "M-" + mgid.Substring(1));

            if (usr != null) { selUsr = usr; StateHasChanged(); }
        }

        
        protected async Task UpdateMALstAsync()
        {
            // lstCt is set to null first, so any render during the await sees no list rather than
            // the old one.
            lstCt = null;
            lstCt = await _dts.GetAllCts(new BFCType[] { BFCType.Employee });

        }

        /// <summary>
        /// Formats a duration as HH:mm. Without bh, whole days are prefixed: 1 day 2 h 5 min gives
        /// "1T02:05". With bh, total hours are used instead: the same span gives "26:05". A null
        /// span gives "--:--".
        /// </summary>
        protected string FormatTSpan(TimeSpan? ts, bool bh = false)
        {
            string rv = "";

            if (ts != null)
            {
                if (Math.Floor(ts.Value.TotalDays) > 0 && !bh) rv += Math.Floor(ts.Value.TotalDays).ToString()+"T";

                rv += (bh ? Math.Floor(ts.Value.TotalHours).ToString().PadLeft(2,'0') : ts?.Hours.ToString().PadLeft(2, '0')) + ":" + ts?.Minutes.ToString().PadLeft(2, '0');
            }
            System.Console.WriteLine((rv.Length<1)?"--:--": rv);
            if (rv.Length < 1) return "--:--";
            else return rv;
        }

        protected async Task OnItemOpacityChange(ChangeEventArgs e)
        {
            ItmOpc = Convert.ToInt32(e.Value);
            // The fade of the items: the slider's start value 1 gives none, 4 gives .3.
            var opc = ((float)ItmOpc - 1) / 10;

            // The script call is not awaited, so the handler returns before the script has applied
            // the opacity.
            _js.InvokeVoidAsync("bfcal.ChangeItemOpc",opc);
        }

        /// <summary>
        /// Turns typed times into 24-hour HH:mm. "am" is tested before "pm", and a marker anywhere
        /// in the text counts. If the hour part is not a number, the trimmed text without the
        /// marker is returned as it is.
        /// </summary>
        private string NormTm(string st) {
            bool? isAM = null;
            var rstr = "";
            if (st.Contains("am", StringComparison.InvariantCultureIgnoreCase))
            {
                rstr = st.Replace("am", "", StringComparison.InvariantCultureIgnoreCase).Trim();
                isAM = true;
            }
            else if(st.Contains("pm", StringComparison.InvariantCultureIgnoreCase))
            {
                rstr = st.Replace("pm", "", StringComparison.InvariantCultureIgnoreCase).Trim();
                isAM = false;
            }
            else
            {
                rstr = st.Trim();
            }
            var adr = rstr.Split(':');
            if (adr.Length > 0) 
            {
                int comph;
                
                if (int.TryParse(adr[0], out comph))
                {
                    // 12 am becomes hour 0 and 12 pm stays 12. Other pm hours get 12 added, so "3
                    // pm" gives 15. Without a marker, the hour is kept as typed.
                    var h = isAM == null ? adr[0] : (isAM == true) ? (comph == 12 ? "0" : adr[0]) : (comph == 12 ? 12 : int.Parse(adr[0]) + 12).ToString();
                    
                    // Pads both parts to two digits, so "9:5 pm" becomes "21:05". Without a colon
                    // the minutes are 0, so "9 pm" becomes "21:00".
                    rstr = h.PadLeft(2, '0') + ":" + (adr.Length > 1 ? adr[1] : "0").PadLeft(2, '0');
                }
            }
            
            return rstr;
        }

        protected async Task TLnExportClick(int etp)
        {
            await _js.InvokeVoidAsync("bfcal.CreateTimelineSvg", etp);
        }

        [JSInvokable]
        public void OnNewItemJS(string uid,DateTime dtst,string? grp =null)
        {
            // New items get the prefix "N-" before the script's id. Start and start time are both
            // taken from the local-time value of dtst.
            BFTLnItemEx ti = new BFTLnItemEx() { Id = "N-" + uid, start= dtst.ToLocalTime(), @group=grp, tms = new TimeOnly(dtst.ToLocalTime().Hour, dtst.ToLocalTime().Minute) };
            OnNewItem(ti, true);
        }
        [JSInvokable]
        public async Task OnCurItemRemoved()
        {
            // Passing IsNewMd lets the cancel step know whether the removed item was a new,
            // unsaved one.
            if (IsEditMd || IsNewMd) OnEditCancel(IsNewMd);
        }



        [JSInvokable]
        public void OnItemMoved(string sid, string gid, DateTime dtst, DateTime? dtend)
        {
            System.Console.WriteLine("sid "+sid+"  "+curItem.Id);
            // Moves reported for any item other than the one being edited are ignored.
            if (GetCurJsID() == sid)
            {
                curItem.start = dtst.ToLocalTime();
                curItem.tms = new TimeOnly(dtst.ToLocalTime().Hour, dtst.ToLocalTime().Minute);
                System.Console.WriteLine("st "+curItem.start.ToString());
                if (dtend!=null)
                {
                    DateTime ed = dtend.Value.ToLocalTime();
                    curItem.end = ed;
                    TimeSpan tsp = ed.Subtract(curItem.start??DateTime.Now);
                    // Spans over 23 hours are treated as multi-day: the end time becomes the end's
                    // clock time.
                    if (tsp.TotalHours > 23)
                    {
                        short pt = curItem.pri;
                        // Clears the bit of value 8 and keeps every other bit. For example, 29
                        // becomes 16 ^ 5 = 21. Both halves are disjoint, so the XOR acts as an OR.
                        if ((pt & (short)EvPrio.allday) > 0) curItem.pri = (short)((pt/16*16)^(pt-pt/8*8));
                        curItem.tme = new TimeOnly(ed.Hour, ed.Minute);
                    }
                    else
                        curItem.tme = ((curItem.pri & (short)EvPrio.allday) > 0) ? new TimeOnly(tsp.Hours, tsp.Minutes) : new TimeOnly(ed.Hour, ed.Minute);
                    // The end has just been set, so any pending validation message for the end
                    // time is dropped.
                    if (valFields.ContainsKey("etm")) valFields.Remove("etm");
                }
                if(lstGrp != null && gid != curItem.group)
                {
                    System.Console.WriteLine("Group changed");

                    // Check if new GroupID valid;
                    BFUGroup? tg = lstGrp?.FirstOrDefault(p => p.id == gid);
                    // The group is changed only when gid exists in lstGrp, but InpGroupMD and
                    // selUsr below are updated either way.
                    if(tg != null)
                    {
                        curItem.group = gid;
                    }
                    InpGroupMD = true;
                    // Group ids starting with M are handled as a single employee. The group input
                    // mode is switched off and the employee is looked up without awaiting.
                    if (gid.StartsWith('M'))
                    {
                        InpGroupMD = false;
                        UpdateSelUser(gid);
                    }
                    else selUsr = null;
                }
                StateHasChanged();
            }
        }
        [JSInvokable]
        public async Task OnItemSelChanged(string[] sids)
        {
            // While a group is being edited, selection changes from the script are ignored.
            if (selMd == SelModes.grpSel && IsEditMd) return;
            // Two or more ids leave selMd at its previous value. Only zero or one id changes it.
            if (sids.Length < 1)
            {
                System.Console.WriteLine("sel empty");
                selMd = SelModes.noSel;
            }
            else if (sids.Length == 1)
            {
                System.Console.WriteLine("single sel");
                selMd = SelModes.itmSel;
                var tm = lstItm?.FirstOrDefault(p => p.Id == sids[0]);
                if (tm != null)
                {
                    if(tm.group !=null)
                    {
                        // For direct items
                        BFUGroup g = (lstGrp?.FirstOrDefault(p => p.id == tm.group));
                        if (g != null && g.id.StartsWith('M'))
                            UpdateSelUser(g.id);
                    }
                }
            }
            lstSel = sids.ToList();
            // The contact is loaded only for a single-item selection, and the call is not awaited.
            if (selMd == SelModes.itmSel) UpdateSelContact();
            else selCt = null;
            
            
            StateHasChanged();
        }
        [JSInvokable]
        public async Task<bool> OnGroupSel(string sgp)
        {
            // Returning false tells the script that group selection is refused during editing.
            if (IsEditMd) return false;
            if (sgp != null)
            {
                lstCt = null;
                if (sgp.StartsWith("M"))
                {
                    lstCt = await _dts.GetAllCts(new BFCType[] { BFCType.Employee });
                    // An M group selects the matching employee contact, for example "M7" gives
                    // "M-7". The employee list is awaited here.
                    selCt = lstCt.FirstOrDefault(p => p.Id == "M-" + sgp.Substring(1));

                }
                else
                {
                    selCt = null;
                    // For other groups, the employee list is reloaded without awaiting, so lstCt
                    // stays null until the load completes.
                    UpdateMALstAsync();
                }
                selMd = SelModes.grpSel;
                // First throws if sgp is missing from a non-null lstGrp, so the script must only
                // send known group ids.
                curGroup = lstGrp?.First(p => p.id == sgp);
                lstSel.Clear();
            }
            else if(selMd==SelModes.grpSel)
            {
                selMd = SelModes.noSel;
                curGroup = null;
                selCt = null;
                lstSel.Clear();
            }

            StateHasChanged();
            return true;
        }
        [JSInvokable]
        public async Task ShowAlert(int alc)
        {
            // The code is zero-padded to three digits, so 4 gives "tlmsg004". If no MsgType member
            // has that name, mt keeps its default value.
            var alm = "tlmsg" + alc.ToString().PadLeft(3, '0');
            System.Enum.TryParse(alm, out MsgType mt);
            Alert?.Show(mt);
        }

        /// <summary>
        /// For JS-Interface: eval if full selection isallowed
        /// </summary>
        /// <returns></returns>
        [JSInvokable]
        public bool CanSelect()
        {
            // Selection is refused while a group is edited, or while an item selection is being
            // edited or created. With no selection it is always allowed.
            if (selMd == SelModes.grpSel && IsEditMd) return false;
            if (selMd == SelModes.itmSel)
            {
                if (IsEditMd || IsNewMd) return false;
            }
            return true;
        }
        /// <summary>
        /// For JS-Interface: eval if full modal content is allowed,
        /// otherwise only closing is allowed.
        /// </summary>
        /// <returns></returns>
        [JSInvokable]
        public bool GetIsModal()
        {
            // Each time this reports modal, it also shows message tlmsg004 as a side effect.
            bool bm = IsEditMd || IsNewMd;
            if (bm && Alert != null)
            {
                Alert.Show(MsgType.tlmsg004);
            } return bm;
        }



        [JSInvokable]
        public void OnBrowserBtn(string starg, string ssb = null)
        {
            // In archive mode, the selection is cleared before the map drop handler runs.
            if (IsArchMd) { lstSel.Clear();}
            _js.InvokeVoidAsync("bfmap.OnMapDropClick",true,false);
        }
    }
}

/*
 * Runs the editing side of a timeline component. Input handlers for an item's text, priority,
 * type, icon, group, contact, start and end write onto curItem, then echo the change to the
 * JavaScript timeline through bfcal interop calls so the drawn item follows the edit. Date and
 * time handlers record each field's validity in valFields and show errors in valSum. OnEditOkClick
 * sends the item, or a chosen history version, through _dts.UpdateCalItems, swaps the result into
 * lstItm and resets the shared edit state (IsNewMd, IsEditMd, IsArchMd, lstSel, selMd). Other
 * handlers create and edit groups, run the search bar and switch between live and archive views.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Zalbezo.Shared.BKat;

using System.Net.Http.Json;
using System.Security.Claims;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.ComponentModel;
using System.Linq;

using Zalbezo.Client.Components;
using Zalbezo.Client.UxS;
using Zalbezo.Shared;

using BFTLnItemEx = Zalbezo.Client.Components.BFTimeLine.BFTLnItemEx;

namespace Zalbezo.Client.Components;

public partial class BFTimeLine : ComponentBase
{
    #region Event Handlers
    /// <summary>
    /// In group selection mode with a group form open, saving only logs and closes the form through
    /// OnGroupEditCancel. Otherwise an open item is validated, stored and redrawn. In the
    /// whole-timeline archive view, the selected entry is sent back instead.
    /// </summary>
    protected async Task OnEditOkClick()
    {
        //if group mode just return
        if (selMd == SelModes.grpSel)
        {
            if (IsNewMd || IsEditMd)
            {
                Console.WriteLine("Edit group mode -- ok click");
                var curlg = lstGrp?.FirstOrDefault(p => p.id == curGroup!.id);
                // The member counts of the stored and the edited group are compared only to log a
                // change; nothing is saved here.
                if(curGroup!.usr is not null && (curlg!.usr is not null && curlg.usr.Count != curGroup.usr.Count))
                {
                    Console.WriteLine("usr changed");
                }
                OnGroupEditCancel();
                return;
            }
        }

        // Because && binds tighter than ||, this branch is entered whenever IsNewMd or IsEditMd is
        // set.
        if (IsNewMd || IsEditMd || IsEditMd && IsArchMd && lstSel.Count > 0)
        {
            // Validate() clears the date messages (TimeLnValidation), so a refused date is read before it.
            var hadMessages = edContext?.GetValidationMessages().Any() == true;
            // Parsed as (!hadMessages && Validate()) || IsArchMd. When messages already exist,
            // Validate() is skipped by short-circuit, so they survive. Archive mode saves a
            // history version without validating it.
            if (!hadMessages && edContext?.Validate() == true || IsArchMd)
            {
                Console.WriteLine("Valid");
                //update values
                string? csi = curItem!.Id;
                string? nid = csi;
                
                // In archive mode the first selected history entry is sent, but with the live
                // item's id, so it is stored over the current item. lstSel is cleared because it
                // held the history selection, not timeline items.
                var itmup = IsArchMd ? lstHst!.First(p => p.Id == lstSel.First()) : curItem!.ToTLItem();
                if (IsArchMd) { itmup.Id = csi; lstSel.Clear(); }

                // A null response is treated as a failed save. An empty list skips the list update
                // but still runs the reset below.
                var resp = await _dts.UpdateCalItems(new List<BFTLnItem> { itmup });

                if (resp is not null)
                {
                    var rval = resp!.FirstOrDefault();
                    if(rval is not null)
                    {
                        //update list
                        var itmexs = lstItm!.FirstOrDefault(p => p.Id == csi);
                        // The old entry is found by the pre-save id, because a new item's id can
                        // differ from the id the server returns.
                        if (itmexs is not null) 
                        {
                            lstItm.Remove(itmexs);
                        }

                        // lstItm may be the cache's own list (scope All), which already holds rval.
                        if (!lstItm!.Contains(rval)) lstItm.Add(rval);
                        nid = rval.Id;
                        // Ids starting with 'N' mark items not yet stored. Their JS id is the id
                        // without its first two characters. Only for them does OnEditCancel
                        // receive the server id rval.Id as the third argument.
                        bool isn = csi.StartsWith('N');
                        // The item is redrawn as stored, so a version restored from the history shows at once.
                        var sct = rval.ctid is null ? null : (await _dts.GetAllCts(null))?.FirstOrDefault(p => p.Id == rval.ctid);
                        _js.InvokeVoidAsync("bfcal.UpdateItem", new { id = isn ? csi.Substring(2) : csi, cont = FmtItmContent(rval.stxt ?? TLSDe[1], sct),
                            classNames = FmtItmClass(rval.ctp, rval.pri), type = GetItmType(rval.ctp), start = rval.start, end = rval.end, group = rval.group });
                        _js.InvokeVoidAsync("bfcal.OnEditCancel", new { id = isn ? csi.Substring(2) : csi }, false, isn ? rval.Id : null, true);

                    }
                }
                else 
                {
                    // On failure the item is still closed in JS, and IsNewMd tells OnEditCancel
                    // whether the item being cancelled was new.
                    Alert?.Show(DlgAlert.MsgType.tlmsg008, 2400, false);
                    _js.InvokeVoidAsync("bfcal.OnEditCancel", new { id = GetCurJsID() }, IsNewMd, null, true);
                }
                // A save from the item's history view also leaves that view.
                if (IsArchMd) { await OnHistModeToggle(); }
                
                IsNewMd = false;
                IsEditMd = false;
                edContext = null;
                curItem = null;
                // After a save the saved item stays selected. nid is the returned id, or the old
                // one if the save failed (a new item is then dropped).
                lstSel.Clear(); if (lstItm!.Any(p => p.Id == nid)) lstSel.Add(nid);
                selMd = SelModes.itmSel;
                EdOkState = false;
                valFields.Clear();
                CanLookup = true;
                UseSmallCards = false;
                StateHasChanged();
            }
        }
        else if (IsArchMd && lstSel.Count > 0) 
        {
            // Archive view of the whole timeline with no item open: the selected entry of lstItm
            // is sent back through UpdateCalItems. Archive mode is left whether or not the call
            // succeeds.
            Console.WriteLine("Restore/upd from Archive");
            var itmup = lstItm!.First(p => p.Id == lstSel.First());
            var uresp = await _dts.UpdateCalItems(new [] { itmup });
            if (uresp == null)
            {
                Alert?.Show(DlgAlert.MsgType.tlmsg008, 2400, false);
            }
            OnHistModeToggle();
        }
    }

    /// <summary>
    /// Moves the current item to group gid and redraws it in JS. The second argument is the inverse
    /// of GrpShowAll. An id not found in lstGrp only raises an alert and leaves curItem.group
    /// unchanged.
    /// </summary>
    protected async Task OnGroupChange(string? gid)
    {
        var grS = lstGrp?.FirstOrDefault(p => p.id == gid);
        if (grS is not null)
        {
            curItem!.group = grS.id;
            _js.InvokeVoidAsync("bfcal.ChangeCurGroup", new 
            {
                id = grS.id, cont = FmtGrpCont(grS.nsrt), nam = grS.gname, classNames = FmtGrpClass(grS.id)
            }, !GrpShowAll);
        }
        else
        {
            Alert!.Show(DlgAlert.MsgType.tlDevMsg002, 2400);
        }
    }

    /// <summary>
    /// Text edits pass through OnEdItemChange, which redraws the item with the typed text.
    /// </summary>
    protected async Task OnItemTextInput(ChangeEventArgs e)
    {
        OnEdItemChange(EField.stx, e.Value?.ToString());
    }

    /// <summary>
    /// ip becomes the low three bits of curItem.pri; see OnEdItemChange.
    /// </summary>
    protected async Task OnSetItemPrio(int ip)
    {
        OnEdItemChange(EField.pri, ip);
    }

    /// <summary>
    /// Switches the all-day flag in a priority value and keeps curItem.tme consistent with it. Span
    /// mode stores the item's duration in tme; normal mode stores the end's time of day. pr is
    /// returned unchanged when the flag already matches IsSp.
    /// </summary>
    protected short SetSpan(short pr, bool IsSp)
    {
        if (curItem.end == null && IsSp)
        {
            // A span needs an end, so a missing end gets start plus one hour.
            curItem.end = curItem.start!.Value.AddHours(1);
        }
        if ((pr & (short)EvPrio.allday) > 0 != IsSp)
        {
            //adjust end date
            if (curItem.start!.Value < curItem.end!.Value)
            {
                // Example: start 10:00, end 12:30 gives diff 2:30, so tme becomes 02:30 in span
                // mode. When start is not before end, tme is left as it was.
                var diff = curItem.end.Value.Subtract(curItem.start.Value);
                if (IsSp)
                {
                    // A span must last between one minute and 23 hours. Outside that range, etm is
                    // marked invalid and tme stays null until a valid end time is entered.
                    if(diff.TotalHours > 23 || diff.TotalMinutes < 1)
                    {
                        AddValField("etm", false);
                        curItem.tme = null; //temporary set null
                    }
                    else
                    {
                        curItem.tme = new TimeOnly(diff.Hours,diff.Minutes);
                        if (valFields.ContainsKey("etm")) { AddValField("etm", true); }
                    }
                }
                else
                {
                    curItem.tme = new TimeOnly(curItem.end.Value.Hour, curItem.end.Value.Minute);
                    if (valFields.ContainsKey("etm")) { valFields.Remove("etm"); }
                }
            }
            if (!IsSp)
            {
                // Keeps every bit except bit 3 (value 8). Example: pr 29 (0b11101) gives (16) XOR
                // (29 - 24 = 5) = 21 (0b10101).
                return (short)(((pr >> 4 << 4) ^ (pr - (pr >> 3 << 3))));
            }
            // The flag is known to be clear here, so XOR sets it.
            return (short)(pr ^ (short)EvPrio.allday);
        }
        return pr;
    }

    /// <summary>
    /// Applies one field change to curItem, resolves the item's contact, and pushes the redrawn
    /// content, classes, type, dates and group to bfcal.UpdateItem. EField values without a case
    /// here, such as stx, dts, dte and ct, only trigger the redraw.
    /// </summary>
    protected async Task OnEdItemChange(EField obj, object? vl = null)
    {

        //update the item values and send them to js to update the content
        switch (obj)
        {
            // Bits 3 and up of pri are kept and the low three bits are replaced by vl. Example:
            // pri 13 (0b1101), vl 2 gives 8 ^ 2 = 10. Values above 7 also flip higher bits.
            case EField.pri: curItem!.pri = Convert.ToInt16((curItem.pri >> 3 << 3) ^ (int)(vl ?? 0)); break;
            // ctp holds the type in its low four bits and the icon from bit 4 up. A type change
            // keeps ctp >> 4 as the second argument of GetClCD.
            case EField.typ: curItem!.ctp = GetClCD(Convert.ToInt16(vl), Convert.ToInt16(curItem.ctp >> 4)); break;
            // An icon change keeps the low four type bits (ctp & 15). A null vl leaves ctp
            // unchanged.
            case EField.ico: if (vl is not null) { int stp = (curItem.ctp & 15); curItem.ctp = GetClCD((short)stp, Convert.ToInt16(vl)); } break;//Icon
        }

        BFCont? cct = null;
        if (curItem.ctid is not null)
        {
            // selCt is reused only if it is the item's contact. Otherwise the full list is
            // fetched, and the match, or null, is cached in selCt.
            cct = selCt is not null ? selCt.Id == curItem.ctid ? selCt : null : null;
            if (cct is null)
            {
                //get contact from adb
                var cts = await _dts.GetAllCts(null);
                if (cts is not null)
                {
                    selCt = cts!.FirstOrDefault(p => p.Id == curItem.ctid);
                    cct = selCt;
                }
            }
        }

        var cI = curItem;
        // For a text edit the new value is shown, with null as empty. For other edits the stored
        // text is shown.
        var ctx = obj == EField.stx ? ((vl is not null)  ? vl?.ToString() : "" ) : curItem!.stxt;

        await _js.InvokeVoidAsync("bfcal.UpdateItem", new 
        {
            id = GetCurJsID(),
            cont = FmtItmContent(ctx == null ? TLSDe[1] : ctx.Length < 1 ? IsNewMd ? TLSDe[0] : TLSDe[1] : ctx, cct),
            classNames = FmtItmClass(cI.ctp, cI.pri),
            type = GetItmType(cI.ctp),
            start = obj == EField.dts ? (DateTime?)vl : cI.start,
            end = obj == EField.dte ? (DateTime?)vl : cI.end,
            group = cI.group
        });
    }

    /// <summary>
    /// Parses a start date. When a start time (tms) is set, that time is put on the parsed day. The
    /// start must lie before the end, and its year between 1990 and two years past the current
    /// year.
    /// </summary>
    protected async Task OnStartDtInput(ChangeEventArgs e)
    {
        if (e.Value!.ToString()!.Length > 0)
        {
            string? sd = e.Value!.ToString();
            var dt = DateTime.Now;
            if (DateTime.TryParse(sd, out dt))
            {
                bool bVal = true;
                bool tVal = true;

                if (curItem.tms is not null) //check for total value, only date could be valid
                {
                    // The time from tms overrides any time in the parsed text, so the date field
                    // only chooses the day.
                    dt = new DateTime(dt.Year, dt.Month, dt.Day, curItem!.tms!.Value.Hour, curItem!.tms!.Value.Minute, 0);
                }

                if(curItem.end!= null)
                {
                    if(dt >= curItem.end) { bVal = false; }
                    if (curItem.tms is not null && !bVal)
                    {
                        // tVal stays true when the refused start is on another day than the end.
                        // On the same day the time is the cause, and stm is marked invalid.
                        // Example: end 09:00, tms 10:00, same day, gives tVal false.
                        tVal = curItem.end!.Value.Year != dt.Year || curItem.end!.Value.Month != dt.Month || curItem.end!.Value.Day != dt.Day;
                    }
                }
                if (dt.Year < 1990 || dt.Year > (DateTime.Now.Year + 2))
                {
                    bVal = false;
                }
                // Errors from earlier input are cleared before the new result is shown.
                valSum?.ClearErrors("start");
                valSum?.ClearErrors("tms");
                if (!bVal)
                {
                    await Task.Delay(30);
                    var errs = new Dictionary<string, List<string>>();
                    errs.Add("start", new List<string>() { "bad start date" });
                    if(!tVal){AddValField("stm", false);}
                    valSum!.DisplayErrors(errs);
                }
                else
                {
                    if (valFields.ContainsKey("stm")) { valFields.Remove("stm"); }
                    curItem.start = dt;
                    
                    // curItem.start is set first, so the redraw reads the same value either way.
                    OnEdItemChange(EField.dts, curItem.start);
                }
                Console.WriteLine(Convert.ToDateTime(sd)); 
            }
        }
    }

    /// <summary>
    /// Puts the entered time on the start's current date. It is accepted only if the result is
    /// before the end, or if there is no end. Any other path, including empty input, no start or a
    /// parse failure, falls through to the error block.
    /// </summary>
    protected async Task OnStartTmInput(ChangeEventArgs e)
    {
        if(e.Value!.ToString()!.Length > 0)
        {
            if (curItem.start is not null)
            {
                string sd = e.Value.ToString()!;
                TimeOnly dt = new TimeOnly();
                bool valid = false;
                if (TimeOnly.TryParse(sd, out dt))
                {
                    var tinp = curItem.start.Value;
                    valid = true;
                    var nst = new DateTime(tinp.Year, tinp.Month, tinp.Day, dt.Hour, dt.Minute, 0);
                    if(curItem.end!=null  && nst >= curItem.end) { valid = false; }
                    if (valid)
                    {
                        curItem.start = nst;
                        valSum?.ClearErrors("start");
                        valSum?.ClearErrors("tms");
                        AddValField("stm", true);
                        OnEdItemChange(EField.dts, curItem.start);
                        return;
                    }
                }
            }
        }
        // Both the date and the time field are flagged, since either could have made the start
        // invalid.
        await Task.Delay(30);
        var errs = new Dictionary<string, List<string>>();
        errs.Add("start", new List<string>() { "bad start date" });
        errs.Add("tms", new List<string>() { "bad start time" });
        valSum!.DisplayErrors(errs);
        AddValField("stm", false);
    }

    /// <summary>
    /// Parses an end date, keeping tme as its time of day, and requires it to be after the start.
    /// </summary>
    protected async Task OnEndDtInput(ChangeEventArgs e)
    { 
        if(e.Value?.ToString()!.Length  > 0) 
        {
            string sd = e.Value.ToString()!;
            var dt = DateTime.Now;
            if (DateTime.TryParse(sd, out dt))
            {
                bool bVal, tv = bVal = true;
                if (curItem.tme is not null)
                {
                    dt = new DateTime(dt.Year,dt.Month,dt.Day,curItem.tme.Value.Hour, curItem.tme.Value.Minute,0);
                }
                
                if (curItem.start != null)
                {
                    var st = curItem.start.Value;
                    if (st >= dt) { bVal = false; }
                    // A refused end on the start's own day blames the time, so etm is marked
                    // invalid as well.
                    if (!bVal && (st.Year == dt.Year && st.Month == dt.Month && st.Day == dt.Day)) { tv = false; }
                }

                valSum.ClearErrors("end");
                valSum.ClearErrors("tme");

                if (!bVal)
                {
                    await Task.Delay(30);
                    var errs = new Dictionary<string, List<string>>();
                    errs.Add("end", new List<string>() { "bad end date" });
                    // While the end is invalid, the item's type bits are stashed in otp and the
                    // type is set to 0. A later valid end restores them.
                    int ctpv = curItem.ctp & 15;//temp unscoped rule
                    if(ctpv > 0)
                    {
                        curItem.otp = (short)ctpv;
                        await OnEdItemChange(EField.typ, 0); //reset
                        
                    }
                    if(!tv){ AddValField("etm", false); }
                    valSum.DisplayErrors(errs);
                }
                else
                {
                    if (valFields.ContainsKey("etm")) { valFields.Remove("etm"); }
                    curItem.end = dt;
                    if (curItem.otp > 0)
                    {
                        // Restoring the type already redraws with the new curItem.end, so no
                        // separate end redraw is sent.
                        await OnEdItemChange(EField.typ, curItem.otp); //reset
                    }
                    else
                    {
                        OnEdItemChange(EField.dte, curItem.end);
                    } 
                    curItem.otp = 0;
                }
            }
        }
    }

    /// <summary>
    /// Sets the end time from input. In all-day (span) mode the entered time is a duration added to
    /// the start, matching what SetSpan stores in tme. Otherwise it is a time on the end's date.
    /// Example: span mode, start 22:00, entered 03:30 gives an end of 01:30 on the next day.
    /// </summary>
    protected async Task OnEndTmInput(ChangeEventArgs e)
    {
        if (e.Value?.ToString()!.Length > 0)
        {
            if(curItem.end is not null)
                {
                TimeOnly et = new TimeOnly();
                if (TimeOnly.TryParse(e.Value?.ToString(), out et))
                {
                    var etV = curItem.end.Value;
                    bool spP = (curItem.pri & (short)EvPrio.allday) > 0;
                    bool valid = true;
                    etV = spP ? curItem.start!.Value.Add(new TimeSpan(et.Hour, et.Minute, 0)) : new DateTime(etV.Year, etV.Month, etV.Day, et.Hour, et.Minute, 0);
                    if (curItem.start is not null)
                    {
                        if (curItem.start!.Value >= etV)
                        {
                            valid = false;
                        }
                    }
                    if (valid)
                    {
                        valSum?.ClearErrors("end");
                        valSum?.ClearErrors("tme");
                        await AddValField("etm", true);
                        curItem.end = etV;
                        await OnEdItemChange(EField.dte, curItem.end);

                        // The type stashed in otp while the end was invalid is put back once the
                        // end is accepted.
                        if (curItem.otp > 0)
                        {
                            OnEdItemChange(EField.typ, curItem.otp); //reset or put a timeout
                        }
                        curItem.otp = 0;//important to reset here
                        return;
                    }
                }

            }
        }//if not valid//shows the error anyway
        // Reached on empty input, a missing end, a parse failure or an end not after the start.
        await Task.Delay(30);
        var errs = new Dictionary<string, List<string>>();
        errs.Add("end", new List<string>() { "bad end date" });
        errs.Add("tme", new List<string>() { "bad end time" });
        // Same type stash as for a refused end date, so the item is drawn without its type while
        // the end is invalid.
        int ctp = curItem.ctp & 15;//temp unscoped rule
        if (ctp > 0)
        {
            curItem.otp = (short)ctp;
            OnEdItemChange(EField.typ, 0); //reset
        }
        if (valSum != null) { valSum.DisplayErrors(errs); }
        AddValField("etm", false);
    }
    /// <summary>
    /// valFields maps a field key ("stm", "etm") to its validity. This replaces any existing entry,
    /// so each key holds one flag. It runs synchronously.
    /// </summary>
    protected async Task AddValField(string sf, bool vl)
    {
        if (valFields.ContainsKey(sf))
        {
            valFields.Remove(sf);
        }
        valFields.Add(sf, vl);
    }

    /// <summary>
    /// Switches the editor subpanel and prepares it. eDate fills the end input, eUser chooses
    /// between group and user input, eCt loads contacts and Inf loads the item's history.
    /// </summary>
    protected async Task OnChangeEditMD(EDModes edm)
    {
        edMd = edm;
        Console.WriteLine("edCH:: "+curItem.end);
        if(edm == EDModes.eDate)
        {
            // The object array becomes the params argument list, so the JS function receives one
            // value. For all-day items that value is the duration end - start, otherwise the end
            // itself.
            _js.InvokeVoidAsync("bfcal.SetEndInputValue", new [] 
            { 
                (curItem!.pri & (short)EvPrio.allday) > 0 ? (object?)(curItem.end == null ? null : (curItem.end-curItem!.start!.Value)) : curItem.end 
            });
        }
        else if(edm == EDModes.eUser)
        {
            // A missing group counts as "G0". Ids starting with 'G' switch the input to group
            // mode.
            string cgr = curItem!.group != null ? curItem.group : "G0";
            InpGroupMD = cgr.StartsWith('G');
        }
        else if(edm == EDModes.eCt)
        {
            // The contact list loads in the background; UpdateContactList re-renders when it
            // arrives.
            Task.Run(() => UpdateContactList());
        }
        else if(edm == EDModes.Inf)
        {
            //get item history
            lstSel.Clear();
            // History selection is cleared first so entries from another item are not kept
            // selected.
            Task.Run(async () => await UpdateItemHist(curItem!.Id));
        }
        Console.WriteLine("edMD set to :: "+edMd);
        base.StateHasChanged();
    }

    /// <summary>
    /// Loads private and customer contacts, drops any employees, and sorts by company name, or by
    /// the person's name when there is no company. lstCt becomes null when the fetch fails.
    /// </summary>
    protected async Task UpdateContactList()
    {
        var gcts = await _dts.GetAllCts(new [] { BFCType.Private, BFCType.Customer});
        lstCt = gcts is not null ? gcts!.Where(p => p.tp != BFCType.Employee).OrderBy(p => p.Corp!=null?p.Corp:p.Name).ToList() : null;
        StateHasChanged();
    }

    /// <summary>
    /// Detaches the contact from the item, clears the contact input, and redraws the item without
    /// contact details.
    /// </summary>
    protected async Task RemoveSelCt()
    {
        curItem.ctid = null;
        selCt = null;
        ctFilt = null;
        _js.InvokeVoidAsync("bfapp.bfCt.clearInput", "ipctn");
        await OnEdItemChange(EField.ct, null);
        StateHasChanged();
    }

    /// <summary>
    /// Stores the dropdown filter text; a null value becomes an empty filter.
    /// </summary>
    protected async Task OnCtDropdownInput(ChangeEventArgs e)
    {
        string tf = e.Value != null ? e.Value.ToString() : "";
        ctFilt = tf;
        StateHasChanged();
    }

    /// <summary>
    /// Relies on EDModes order: from any mode before eObj except eTopic the button opens the topic
    /// panel. From eTopic and later modes it saves.
    /// </summary>
    protected async Task OnEdQBtnClick()
    {
        if (edMd < EDModes.eObj && edMd != EDModes.eTopic)
        {
            await OnChangeEditMD(EDModes.eTopic);
        }
        else { OnEditOkClick(); }
    }

    /// <summary>
    /// Scope changes are refused while an item is being edited or created. A real change drops the
    /// selection, contact and user, reloads the live timeline and fits it to view.
    /// </summary>
    protected async Task OnTLScopeChange(BFTLScope sc)
    {
        Console.WriteLine("TLScopeChange "+sc);
        if(IsEditMd|| IsNewMd)
        {
            Alert!.Show(DlgAlert.MsgType.tlmsg004, 2400);
            return;
        }
        if (tlScope != sc)
        {
            tlScope = sc;
            lstSel.Clear();//just to be sure
            selCt = null;
            selUsr = null;
            await UpdateTLine(null);
            _js.InvokeVoidAsync("bfcal.Fit");
        }
        StateHasChanged();
    }

    /// <summary>
    /// eCt and eUser open their panels. eObj needs a selected contact first. Every path closes the
    /// popup bar.
    /// </summary>
    protected async Task OnPopBarClick(EDModes md)
    {
        if(md == EDModes.eCt)
        {
            OnChangeEditMD(md);
        }
        else if(md == EDModes.eObj)
        {
            if (selCt is null)
            {
                Alert!.Show(DlgAlert.MsgType.tlmsg003, 2400);
            }
            else
            { Console.WriteLine("Object Selection comin up"); }
        }
        else if(md == EDModes.eUser)
        {
            OnChangeEditMD(md);
        }
        _js.InvokeVoidAsync("bfapp.bfCt.closeTlnPopRight");
    }

    protected async Task OpenCtDlg()
    {
        // The dialog itself is opened by whoever handles OnSelectContact.
        await OnSelectContact.InvokeAsync(1);
    }

    protected async Task OnGroupInpDelClick()
    {
        // Choosing "G0" clears the item's group choice through the usual group change path.
        OnGroupChange("G0");
    }
    #endregion

    #region Item Selection API
    /// <summary>
    /// Clears the JS selection that matches the current mode, either items or a group, then leaves
    /// selection mode.
    /// </summary>
    public async Task CancelSelection()
    {
        if(selMd == SelModes.itmSel) 
        {
            _js.InvokeVoidAsync("bfcal.SelectItems",null);
            lstSel.Clear();
        }
        else if(selMd == SelModes.grpSel)
        {
            _js.InvokeVoidAsync("bfcal.ClearGroupSel");
            curGroup = null;
        }
        selMd = SelModes.noSel;
    }
    #endregion

    #region Edit Group interfaces

    /// <summary>
    /// Starts a new group draft in curGroup. The owner's first group gets colour slot 0. Later
    /// groups are capped at 10 for Admin and 3 for others, and take the lowest free colour slot
    /// from 1 to 9. Example: owned groups with gColC 1 and 2 give cs = [3,1,1,0,…], so slot 3.
    /// </summary>
    protected async Task OnHDNewGroupClick()
    {
        //create a default group
        int gcc;
        // gcc is assigned only when lstGrp is not null, thanks to short-circuit evaluation.
        if (lstGrp is null || (gcc = lstGrp.Where(p => p.usrOwn == spUsr.Id).Count())==0)
        {
            curGroup = new BFUGroup() { gname = "New", gColC = 0, usr = new List<string>() };
            IsNewMd = true;
            selMd = SelModes.grpSel;
            return;
        }
        else
        {
            int gm = user.Role == "Admin" ? 10 : 3;
            if (gcc < gm)
            {
                //get free slot by only col
                var ucslots = lstGrp.Where(p => p.usrOwn == spUsr.Id).Select(p => p.gColC);
                byte[] cs = new byte[10];

                foreach (var item in ucslots) { cs[item] = 1; }

                // Slot 0 is filled with a non-zero value so IndexOf never returns it for a later
                // group.
                cs[0] = 3;

                curGroup = new BFUGroup() { gname = "New", gColC = (byte)Array.IndexOf(cs, (byte)0), usr = new List<string>() };
                IsNewMd = true;
                selMd = SelModes.grpSel;
                return;
            }
        }

        // Reached only when the owner already has the maximum number of groups.
        Alert!.Show(DlgAlert.MsgType.tlmsg005, 2000);//group error max cnt
    }
    /// <summary>
    /// In edit mode curGroup is re-read from lstGrp by its id; a new draft is dropped. The search
    /// lookup is enabled again.
    /// </summary>
    protected async Task OnGroupEditCancel()
    {
        CanLookup = true;
        if (IsEditMd)
        {
            curGroup = lstGrp?.FirstOrDefault(p => p.id == curGroup!.id);
        }
        else { curGroup = null; }
        IsEditMd = false;
        IsNewMd = false;
        StateHasChanged();
    }

    /// <summary>
    /// Adds or removes member mid from the group draft as the checkbox changes.
    /// </summary>
    protected async Task OnGrpMACheckChanged(ChangeEventArgs e, string mid)
    {
        if (e.Value is not null)
        {
            if ((bool)e.Value!)
            {
                curGroup!.usr!.Add(mid);
            }
            else
            {
                curGroup!.usr!.Remove(mid);
            }
            StateHasChanged();
        }
    }

    protected async Task OnGrpActSwitchChange(ChangeEventArgs e)
    {
        if (e.Value is not null)
        {
            curGroup!.gact = (bool)e.Value;
            StateHasChanged();
        }
    }
    #endregion

    #region search bar API

    /// <summary>
    /// When closing a lookup that has an active search, the JS filter is reset before CurSearch is
    /// cleared. Opening it moves focus to the search input.
    /// </summary>
    protected async Task OnLookupToggle()
    {
        //restore search
        if (LookupOn && CurSearch!=null) 
        {
            _js.InvokeVoidAsync("bfcal.FilterItems", "", true); 
        }
        CurSearch = null;
        LookupOn = !LookupOn;
        StateHasChanged();
        if (LookupOn) { _js.InvokeVoidAsync("bfapp.bfCt.setInputFocusByBtn", 150); }
    }

    /// <summary>
    /// Any selection is cleared in JS before filtering, so hidden items do not stay selected.
    /// </summary>
    protected async Task OnSearchTextInput(ChangeEventArgs e)
    {
        if (lstSel.Count > 0)
        {
            lstSel.Clear();
            _js.InvokeVoidAsync("bfcal.SelectItems", lstSel);
            StateHasChanged();
        }

        CurSearch = e.Value!.ToString();
        await _js.InvokeVoidAsync("bfcal.FilterItems", e.Value);
    }

    #endregion

    #region Item Editor History API
    /// <summary>
    /// With an item open, this toggles the editor's history subpage. History is loaded on first
    /// use, and the newest entry is preselected. Without an open item, it toggles the whole
    /// timeline between live data and the records from GetCalAud(null).
    /// </summary>
    protected async Task OnHistModeToggle()
    {
        if(IsEditMd && curItem != null) 
        {
            if (!IsArchMd)
            {  //check if no history (so, db was not connected)
                // A null lstHst after reloading means the history could not be fetched, so the
                // subpage is not opened.
                if(lstHst == null)
                {
                    await UpdateItemHist(curItem!.Id);
                    if (lstHst == null)
                    {
                        Alert?.Show(DlgAlert.MsgType.tlmsg010,5000);//db not on
                        return;
                    }
                }
                IsArchMd = true;

                subPgMD = SPGMD.hst;
                curPg = 1;
                if (lstSel.Count < 1 && lstHst.Count > 0)
                {
                    lstSel.Add(lstHst.First().Id);
                }
                StateHasChanged();
            }
            else
            {
                IsArchMd = false;
                curPg = 0;
                StateHasChanged();
                // subPgMD is switched back to the options page only after a 400 ms pause, on a
                // background task.
                Task.Run(async () => {
                    await Task.Delay(400);
                    subPgMD = SPGMD.opt;
                });
            }
            return;
        }

        lstSel.Clear();
        selMd = SelModes.noSel;
        if (!IsArchMd)
        {
            // null means the history store did not answer; an empty list means there is no history
            // to show.
            var hcal = await _dts.GetCalAud(null);
            if (hcal != null)
            {
                if (hcal.Count > 0)
                {
                    IsArchMd = true;
                    await UpdateTLine(hcal);
                    _js.InvokeVoidAsync("bfcal.Fit");
                    StateHasChanged();
                    //show hist
                }
                else
                {
                    Alert?.Show(DlgAlert.MsgType.tlmsg011, 4200, true);
                }
            }
            else
            {
                Alert?.Show(DlgAlert.MsgType.tlmsg010, 5200);//db not on
            }
        }
        else
        {
            IsArchMd = false;
            await UpdateTLine(null);
            _js.InvokeVoidAsync("bfcal.Fit");
        }
    }

    /// <summary>
    /// Loads the audit records for item sid and sorts them newest first, by the date decoded from
    /// minf[1]. A null result leaves lstHst unchanged.
    /// </summary>
    protected async Task UpdateItemHist(string sid)
    {
        var r = await _dts.GetCalAud(sid);
        if(r != null)
            {
            lstHst = r.OrderByDescending(p => DateFromS64(p.minf[1])).ToList();
            StateHasChanged();
        }
    }
    #endregion
}

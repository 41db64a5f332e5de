/*
 * Defines the mode enums of the BFCts component and two handlers that move it between list,
 * archive, tab and edit states. OnDropDragClick is a layered cancel action: it undoes only the
 * innermost active state, checked in this order: archive mode, sub-archive mode, extra page, notes
 * edit, then item edit. When none of these applies it closes the side panel, either by reporting a
 * contact through OnContactSel or by calling the JS map. OnEditStartClick narrows the selection to
 * one item, copies that contact or object into a new edItm with its own EditContext, and sets edit
 * mode. On the notes tab it hands the edit to ntsCp instead.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.JSInterop;
using System.Text.Json;
using Zalbezo.Shared.BKat;
using Zalbezo.Client.Components;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Primitives;
using System.Data.SqlTypes;
using System.Text.Json.Serialization;
using System;
using System.Reflection.Metadata;
using Microsoft.Extensions.Options;
using static System.Net.WebRequestMethods;
using Microsoft.AspNetCore.Components.Routing;
using System.ComponentModel.Design;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.WebAssembly.Authentication;
using System.Net.Http.Json;
using System.Net.Http;

namespace Zalbezo.Client.Components;
public partial class BFCts
{
    public enum SelItmMd
    {
        No = 0,
        Sg = 1,
        Mlt = 2
    }
    public enum CtDlgMd
    {
        ct = 0,
        obj = 1,
    }
    public enum EdMds
    {
        no = 0,
        ed = 1,
        nw = 2,
        /// <summary>
        /// Sedm and Sadd are aliases sharing the values 1 and 2, so checks such as edMd &gt;=
        /// EdMds.ed treat them exactly like ed and nw.
        /// </summary>
        Sedm = ed,
        Sadd = nw,
    }
    /// <summary>
    /// pd is an alias of obs, so both compare equal with the value 2.
    /// </summary>
    public enum ResMd { no = 0, cts = 1, obs = 2, pd = obs }

    /// <summary>
    /// The values are separate bits so they can be combined in the int edOpt, for example ONm | ONr
    /// = 768.
    /// </summary>
    protected enum EDOpt
    {
        Corp = 1,
        ONm = 256,
        ONr = 512,
        ONrTo = 1024,
    }

    protected async Task OnDropDragClick(bool brk)
    {
        if (ArchMD)
        {
            // Archive mode is simply left when an edit is running or the dialog is not on its list
            // tab (tab index below 1). Only on the list tab is the list cleared and reloaded.
            if (edMd >= EdMds.ed || !((curDlgMd == CtDlgMd.ct && ctTab < 1) || (curDlgMd == CtDlgMd.obj && obTab < 1))
                )
            {
                ArchMD = false;
                lstH = null;
                hstSel = null;

                return;
            }
            else if (curDlgMd == CtDlgMd.ct)
            {
                // ct liste
                showCtLoader = true;
                // The list and its selection are emptied before the reload so archive entries and
                // their ids do not remain, while the loader flag shows progress.
                lstCt.Clear();
                ArchMD = false;
                curSearchTxt = "";
                lstCtSel.Clear();
                await UpdateCtList(ctFilt);
                return;
            }

            // obj liste
            showObjLoader = true;
            lstObj.Clear();
            ArchMD = false;
            curSearchTxt = "";
            lstObjSel.Clear();
            await PreLoadObjs();
            return;

        }
        else if (sbArchMD) // sb button
        {
            // On tab 2 of the contact dialog, the object list is reloaded for the first selected
            // contact, which throws if that selection is empty. StateHasChanged runs before the
            // await so the cleared list and the loader appear at once.
            if (curDlgMd == CtDlgMd.ct && ctTab == 2) // ct - liste - obj tab
            {
                // close or reset obj tab sidepanel
                showObjLoader = true;
                lstObjSel.Clear();
                hstSel = null;
                lstObj.Clear();
                sbArchMD = false;
                StateHasChanged();

                await PreLoadObjs(lstCtSel.First());
                // The edited object is selected again after the reload; the cast assumes edItm is
                // a BFObj here.
                if (edMd > EdMds.no)
                    lstObjSel.Add(((BFObj)edItm!).id);
            }
            else await OnSubArchMD(1, false);
            return;
        }
        else if (exPg)
        {
            exPg = false;
            return;
        }

        // Because && binds tighter than ||, each line is its own complete condition. When a notes
        // component exists, its edit is cancelled and nothing else happens.
        if (curDlgMd < CtDlgMd.obj && ctTab == 1 && (sbeMd > EdMds.no || sbArchMD) || // cts
                curDlgMd == CtDlgMd.obj && obTab == 1 && (sbeMd > EdMds.no || sbArchMD))     // objs
        {
            if (ntsCp != null)
            {
                ntsCp.CancelEdit();
                return;
            }
        }

        if (edMd != EdMds.no)
        {
            // A cancelled new item also collapses the details view.
            OnEditCancel(true);
            if (edMd == EdMds.nw)
                OnItemDetailsToggle(false, false);
            return;
        }

        // close sidepanel
        Console.WriteLine("bfcts:: HD Cancel");

        // In contact result mode, the result goes to the caller: null unless resSel is set,
        // otherwise the contact matching the first selected id. The call is not awaited.
        if (brk &&
           curDlgMd == CtDlgMd.ct && iResMd == ResMd.cts)
        {
            _ = OnContactSel.InvokeAsync
                ((!resSel) ? null :
                lstCt.First(p => p.Id == lstCtSel.First()));
            resSel = false;
            return;
        }

        // Otherwise the map script is told to close, passing the negation of brk as the second
        // argument.
        _ = _jsRt.InvokeVoidAsync
        ("bfmap.OnMapDropClick", true, !brk);
    }

    protected async Task OnEditStartClick()
    {
        // The selection keeps only the last id so exactly one item is edited; for example, [4, 7,
        // 9] becomes [9].
        if (curDlgMd == CtDlgMd.ct && lstCtSel.Count > 1)
        {
            var last = lstCtSel.Last();
            lstCtSel.RemoveAll(p => !p.Equals(last));
        }
        else if (curDlgMd == CtDlgMd.obj && lstObjSel.Count > 1)
        {
            var last = lstObjSel.Last();
            lstObjSel.RemoveAll(p => !p.Equals(last));
        }

        // A new edit model is built only when none exists yet; otherwise control passes to the
        // check at the end.
        if (edItm == null && editCtx == null)
        {
            if ((curDlgMd == CtDlgMd.ct && ctTab < 1) || (curDlgMd == CtDlgMd.obj && obTab < 1))
            {
                if (curDlgMd == CtDlgMd.ct &&
                    lstCtSel.Count == 1)
                {
                    // The edit works on a field-by-field copy rather than the list entry, and asp
                    // receives a new list (an empty one when it is null).
                    var itm = lstCt.First(p => p.Id == lstCtSel[0]);
                    edItm = new BFCont()
                    {
                        Id = itm.Id,
                        AMail = itm.AMail,
                        Anr = itm.Anr,
                        asp = (itm.asp != null) ? itm.asp.ToList() : new(),
                        ATel = itm.ATel,
                        Corp = itm.Corp,
                        Mail = itm.Mail,
                        Name = itm.Name,
                        VName = itm.VName,
                        Ort = itm.Ort,
                        Plz = itm.Plz,
                        StrNr = itm.StrNr,

                        STel = itm.STel,
                        PTel = itm.PTel,
                        PRtel = itm.PRtel,
                        Uid = itm.Uid,
                        RAdr = itm.RAdr,

                        nsrt = itm.nsrt,
                        mak = itm.mak,
                        tp = itm.tp

                    };

                    // The Corp bit marks that the contact has a Corp value.
                    edOpt = (itm.Corp != null) ? (int)EDOpt.Corp : 0;
                    // Each asp entry gets its own EditContext, and the list capacity is preset to
                    // the entry count.
                    AspCtx = new(((BFCont)edItm).asp != null ? ((BFCont)edItm).asp!.Count : 0);
                    foreach (var asp in ((BFCont)edItm).asp)
                        AspCtx.Add(new EditContext(asp));
                    editCtx = new EditContext(edItm);
                    edMsg = new ValidationMessageStore(editCtx);
                }
                else if (lstObjSel.Count == 1)
                {
                    var itm = lstObj.FirstOrDefault(p => p.id == lstObjSel[0]);

                    edItm = new BFObj()
                    {
                        id = itm!.id,
                        itp = itm.itp,
                        mdt = itm.mdt,
                        mus = itm.mus,

                        kid = itm.kid,
                        onm = itm.onm,
                        str = itm.str,
                        ort = itm.ort,
                        plz = itm.plz,
                        snr = itm.snr,
                        snrt = itm.snrt,

                    };

                    editCtx = new EditContext(edItm);
                    edMsg = new ValidationMessageStore(editCtx);
                    edOpt = ((BFObj)edItm).onm != null ? (int)EDOpt.ONm : 0;
                    // XOR sets the bit here because edOpt is 0 or 256 at this point; with both onm
                    // and snr present, 256 ^ 512 = 768.
                    edOpt = ((BFObj)edItm).snr != null ? (edOpt ^ (int)EDOpt.ONr) : edOpt;
                    Console.WriteLine("edCtx changed: {0}", editCtx!.Model.GetType().Name);
                }

                edMd = EdMds.ed;
                StateHasChanged();
                return;
            }
            else if (!(curDlgMd == CtDlgMd.obj && obTab == 1) &&
                     !(ctTab == 1 && curDlgMd == CtDlgMd.ct && ntsCp != null))
            {
                if (curDlgMd == CtDlgMd.ct && ctTab == 2)
                {
                    if (lstObjSel.Count > 0)
                    {
                        var itm = lstObj.FirstOrDefault(p => p.id == lstObjSel.Last());
                        if (itm != null)
                        {
                            edItm = new BFObj()
                            {
                                id = itm.id,
                                itp = itm.itp,
                                mdt = itm.mdt,
                                mus = itm.mus,

                                kid = itm.kid,
                                onm = itm.onm,
                                str = itm.str,
                                ort = itm.ort,
                                plz = itm.plz,
                                snr = itm.snr,
                                snrt = itm.snrt,

                            };
                            editCtx = new EditContext(edItm);
                            edMsg = new ValidationMessageStore(editCtx);

                            edOpt = ((BFObj)edItm).onm != null ? (int)EDOpt.ONm : 0;
                            edOpt = ((BFObj)edItm).snr != null ? (edOpt ^ (int)EDOpt.ONr) : edOpt;

                            // Both the side-panel edit mode and the item edit mode are switched to
                            // ed.
                            sbeMd = edMd = EdMds.ed;
                            StateHasChanged();
                        }
                    }
                }
                return;
            }
        }
        else if (!(ctTab == 1 && curDlgMd == CtDlgMd.ct && ntsCp != null))
            return;

        ntsCp?.OnEditStart(false);
    }
}

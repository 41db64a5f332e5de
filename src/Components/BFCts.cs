/*
 * Handles the OK, delete and confirm actions of a details header in three areas: contacts, objects
 * and notes. The branch depends on curDlgMd together with ctTab or obTab. The OK click validates
 * the open item and saves it through _dts. In archive mode (ArchMD, sbArchMD) it instead writes
 * the history entry chosen in hstSel back over the item, or restores it. It then patches lstCt,
 * lstObj or lstNotes locally, or reloads them. The delete click only builds dlgMsg and sets
 * showCtDlg; OnCtDlgClose does the deletion for the same branch and then clears showCtDlg.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Zalbezo.Client.Service;
using Zalbezo.Shared;
using Zalbezo.Shared.BKat;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Runtime.ExceptionServices;
using System.Threading.Tasks;

namespace Zalbezo.Client.Components
{
    public partial class BFCts : ComponentBase
    {
        //UI Areas 
        protected EdMds edMd = EdMds.no;
        /// <summary>
        /// Edit mode of the notes area, kept apart from edMd. Code below treats values above
        /// EdMds.no as a note being open, and a successful note save resets it to EdMds.no.
        /// </summary>
        protected EdMds sbeMd = EdMds.no;
        /// <summary>
        /// Every use below is null-conditional, so alerts are simply skipped while this is not set.
        /// </summary>
        protected DlgAlert Alert;

        /// <summary>
        /// Three branches: contact details (ct with ctTab &lt; 1), object details (obj with obTab
        /// &lt; 1, or ct with ctTab == 2) and notes (ctTab == 1 or obTab == 1). Any other mode and
        /// tab combination does nothing.
        /// </summary>
        protected async Task OnHDEditOkClick()
        {
            if (curDlgMd == CtDlgMd.ct && ctTab < 1)
            {
                // Archive mode may go on without an edit context, because it saves a history entry
                // rather than form data.
                if (editCtx != null || ArchMD)
                {
                    if (ArchMD == false)
                    {
                        bool isV = editCtx.Validate();
                        var bcn = (BFCont)edItm;
                        // For employees the nsrt field needs at least two characters. Null or
                        // shorter adds the message "Fehlt!" to edMsg and forces the form invalid.
                        if (bcn.tp == BFCType.Employee)
                        {
                            var nsr = editCtx.Field("nsrt");
                            if (bcn.nsrt == null || bcn.nsrt.Length < 2)
                            {
                                edMsg.Add(in nsr, "Fehlt!");
                                isV = false;
                            }
                            else
                            {
                                edMsg.Clear(nsr);
                                // Validation runs again after the stored message is cleared, so
                                // the field's earlier error no longer counts.
                                isV = editCtx.Validate();
                            }
                        }
                        if (isV)
                        {
                            Console.WriteLine("Form (main) data valid");
                        }
                        // Every AspCtx context is validated even when the main form already
                        // failed, so all of them show their messages. Saving needs both the main
                        // form and all of these to be valid.
                        int invalidCnt = 0;
                        foreach (var x in AspCtx)
                        {
                            if (!x.Validate()) invalidCnt++;
                        }
                        if (invalidCnt < 1) Console.WriteLine("All ASPers edCtx fine");
                        if (invalidCnt > 0 || isV == false) return;

                        // A null result means the save failed; the method then returns without an
                        // alert.
                        var r = await _dts.UpdateCts(new BFCont[] { (BFCont)edItm });
                        if (r != null)
                        {
                            string lrId = null;
                            // Only a new contact (EdMds.nw) keeps the Id of the last returned
                            // entry; the filter is replaced by an empty list before the reload
                            // below.
                            if (edMd == EdMds.nw)
                            {
                                var l = r.LastOrDefault();
                                if (l != null) lrId = l.Id;
                                ctFilt = new List<BFCType>();
                            }
                            await OnEditCancel();
                            // A new contact causes a full reload. For an edit, each returned
                            // contact replaces the entry in lstCt with the same Id, or is appended
                            // when none matches.
                            if (lrId != null)
                            {
                                await UpdateCtList(ctFilt);
                            }
                            else if (r.Count > 0)
                            {
                                foreach (var ct in r)
                                {
                                    var oct = lstCt.FirstOrDefault(p => p.Id == ct.Id);
                                    if (oct != null) lstCt.Remove(oct);
                                    lstCt.Add(ct);
                                }
                                // Sorted again as UpdateCtList sorts, so replaced contacts keep their place.
                                lstCt = lstCt.OrderBy(p => p.Corp != null ? p.Corp : p.Name).ToList();
                            }
                            // The new contact is opened through OnMnItemClicked on a background
                            // task after a 250 ms delay.
                            if (lrId != null)
                            {
                                _ = Task.Run(async () =>
                                {
                                    await Task.Delay(250);
                                    OnMnItemClicked(lrId, new MouseEventArgs(), false);
                                });
                            }
                            // The success alert shows for 3000 ms, after both new and edited
                            // contacts.
                            _ = Task.Run(async () =>
                            {
                                return Alert?.Show(DlgAlert.MsgType.CtMsgUpdOk001, 3000);
                            });
                        }
                        return;
                    }
                    else
                    {
                        // Archive mode does nothing until a history entry is selected.
                        if (hstSel == null) return;
                        // In archive mode with an item open (edMd > EdMds.no) the chosen entry comes from
                        // the history list and is written over the current item; with nothing open
                        // it comes from the main list and is restored by id instead.
                        var bcn = edMd > EdMds.no ? ((IList<BFCont>)lstH).First(p => p.Id == hstSel)
                               : (lstCt.FirstOrDefault(p => p.Id == hstSel));
                        // The overwrite path gives the history entry the open item's Id so that
                        // UpdateCts replaces that item. The restore path passes only the entry's
                        // own Id to RestoreCts.
                        IList<BFCont> r = null;
                        if (edMd > EdMds.no)
                        {
                            bcn.Id = ((BFCont)edItm).Id;
                            r = await _dts.UpdateCts(new BFCont[] { bcn });
                        }
                        else
                        {
                            r = await _dts.RestoreCts(bcn.Id);
                        }
                        if (r != null)
                        {
                            string sni = null;
                            // Restore path: reset the filter, leave archive mode, then open the
                            // first restored contact after 250 ms.
                            if (edMd <= EdMds.no)
                            {
                                ctFilt = new List<BFCType>();
                                var cs = r.FirstOrDefault();
                                sni = cs != null ? cs.Id : null;
                                await OnHDCancelClick(); //removing archiv mode and edit 
                                if (sni != null)
                                {
                                    _ = Task.Run(async () =>
                                    {
                                        await Task.Delay(250);
                                        OnMnItemClicked(sni, new MouseEventArgs(), false);
                                    });
                                }
                            }
                            else
                            {
                                // Overwrite path: leave archive and edit mode, then reload the
                                // list with the current filter.
                                OnHDCancelClick(); //removing archiv mode and edit 
                                await OnEditCancel();
                                await UpdateCtList(ctFilt);
                            }
                        }
                        else
                        {
                            // A null result from either call only shows the unexpected-error
                            // alert.
                            _ = Task.Run(async () =>
                            {
                                return Alert?.Show(DlgAlert.MsgType.UnexpErr);
                            });
                        }
                    }
                }
            }
            else if ((curDlgMd == CtDlgMd.obj && obTab < 1)
                || (curDlgMd == CtDlgMd.ct && ctTab == 2))
            {
                if (editCtx != null || ArchMD || sbArchMD)
                {
                    if (ArchMD == false && sbArchMD == false && editCtx != null)
                    {
                        // For objects only the main edit context is validated; there are no AspCtx
                        // checks.
                        if (!editCtx.Validate()) return;

                        var r = await _dts.UpdateBFObjs(new BFObj[] { (BFObj)edItm });
                        if (r != null)
                        {
                            string nid = null;
                            // Only a new object keeps an id: the first returned one.
                            if (edMd == EdMds.nw && r.Count > 0)
                            {
                                nid = r.First().id;
                            }
                            await OnEditCancel(true);

                            // In the contact dialog, objects are reloaded for the contact whose Id
                            // is the last entry of lstCtSel. In the object dialog the argument is
                            // null.
                            await PreLoadObjs((curDlgMd == CtDlgMd.ct) ? lstCt.First(p => p.Id == lstCtSel.Last()).Id : null);
                            // A new object is opened after 250 ms, through OnObjItemClick in the
                            // contact dialog or OnMnItemClicked in the object dialog. Only edits
                            // get the success alert.
                            if (nid != null)
                            {
                                _ = Task.Run(async () =>
                                {
                                    await Task.Delay(250);
                                    if (curDlgMd == CtDlgMd.ct) OnObjItemClick(nid);
                                    else OnMnItemClicked(nid, new MouseEventArgs(), false);
                                });
                            }
                            else
                            {
                                _ = Task.Run(async () =>
                                {
                                    return Alert?.Show(DlgAlert.MsgType.CtMsgUpdOk001, 3000);
                                });
                            }
                        }
                        return;
                    }
                    else
                    {
                        if (hstSel == null) return;

                        Console.WriteLine("Update to (obj) hst itm " + hstSel);
                        // The history entry is looked up in lstH when it is set, otherwise in
                        // lstObj. If no entry matches hstSel, nothing happens.
                        var ddb = lstH == null ? lstObj : (IList<BFObj>)lstH;
                        var bcn = ddb.FirstOrDefault(p => p.id == hstSel);
                        if (bcn == null) return;

                        // With nothing open, the selection is cleared and the id's first character
                        // is replaced by "R", so "A17" becomes "R17". This needs a non-empty id.
                        if (edMd <= EdMds.no)
                        {
                            lstObjSel = new List<string>();
                            bcn.id = "R" + bcn.id[1..];
                        }
                        else
                        {
                            // With an object open, the entry takes that object's id so the save
                            // overwrites it.
                            bcn.id = ((BFObj)edItm).id;
                        }
                        IList<BFObj> r = await _dts.UpdateBFObjs(new BFObj[] { bcn });
                        if (r != null)
                        {
                            // A restore in the object dialog leaves archive mode and opens the
                            // first returned object; an empty result stops there.
                            if (edMd <= EdMds.no && curDlgMd == CtDlgMd.obj)
                            {
                                await OnHDCancelClick(); //removing archiv mode and edit 
                                var bfo = r.FirstOrDefault();
                                if (bfo == null) return;
                                OnMnItemClicked(bfo.id, new MouseEventArgs(), false);
                            }
                            else
                            {
                                await OnHDCancelClick(); //removing archiv mode and edit 
                                OnEditCancel(true);
                                // Otherwise each object in lstObj is swapped for a returned object
                                // with the same id, and the list is sorted by onm, falling back to
                                // str.
                                lstObj = lstObj.Select(p => r.FirstOrDefault(n => n.id == p.id) ?? p).OrderBy(p => p.onm ?? p.str).ToList();
                            }
                        }
                        else
                        {
                            _ = Task.Run(async () =>
                            {
                                return Alert?.Show(DlgAlert.MsgType.UnexpErr, 0);
                            });
                        }
                    }
                }
            }
            else if ((curDlgMd == CtDlgMd.ct && ctTab == 1)
              || (curDlgMd == CtDlgMd.obj && obTab == 1))
            {
                // The notes branch needs the notes component ntsCp; without it the click does
                // nothing.
                if (ntsCp != null)
                {
                    if (sbArchMD == false)
                    {
                        // Validate yields a BFNote only when the note is valid; anything else
                        // leaves the click without effect.
                        if (ntsCp.Validate() is BFNote ScN)
                        {
                            var r = await _dts.UpdateNotes(new BFNote[] { ScN });
                            if (r != null && r.Count > 0)
                            {
                                // Returned notes replace the entry with the same Nid or are
                                // appended, and lstNotes is created when it is null.
                                foreach (var n in r)
                                {
                                    var no = lstNotes != null ? lstNotes.FirstOrDefault(p => p.Nid == n.Nid) : null;
                                    if (no != null)
                                    {
                                        lstNotes.Remove(no);
                                        lstNotes.Add(n);
                                    }
                                    else
                                    {
                                        if (lstNotes == null) lstNotes = new List<BFNote>();
                                        lstNotes.Add(n);
                                    }
                                }
                                // New and replaced notes go to the end, so this picks the Nid of
                                // the last returned note before the list is sorted.
                                var cl = lstNotes.LastOrDefault();
                                curNt = cl != null ? cl.Nid : null;
                                sbeMd = EdMds.no;
                                // Sort key: notes whose clc has bit 1 set and have no dtDone get
                                // true, which sorts after false. A note with clc = 1 and dtDone
                                // null therefore lands after one with clc = 0. Within each group
                                // the newest mdt comes first.
                                if (lstNotes != null) lstNotes = lstNotes.OrderBy(p => (p.clc != null ? (p.clc & 1) > 0 : false) && p.dtDone == null).ThenByDescending(p => p.mdt).ToList();
                                StateHasChanged();
                            }
                            else
                            {
                                // A null or empty result shows the note error alert for 4800 ms.
                                Alert?.Show(DlgAlert.MsgType.CtNtsUpdErr001, 4800, true);
                            }
                        }
                    }
                    else
                    {
                        if (hstSel == null) return;
                        var hn = ((IList<BFNote>)lstH).FirstOrDefault(p => p.Nid == hstSel);
                        if (hn != null)
                        {
                            // With no note open, "R" is prefixed to the whole Nid, so "N5" becomes
                            // "RN5". This differs from objects, where the first character is
                            // replaced. With a note open, the entry takes curNt so it overwrites
                            // that note.
                            if (sbeMd <= EdMds.no)
                            {
                                hn.Nid = "R" + hn.Nid;
                            }
                            else
                            {
                                hn.Nid = curNt;
                            }
                            var r = await _dts.UpdateNotes(new BFNote[] { hn });
                            if (r != null)
                            {
                                if (r.Count > 0)
                                {
                                    // When overwriting, the current note is removed first. Only
                                    // the first returned note is added.
                                    if (sbeMd > EdMds.no)
                                    {
                                        var cp = lstNotes.FirstOrDefault(p => p.Nid == curNt);
                                        if (cp != null) lstNotes.Remove(cp);
                                    }
                                    lstNotes.Add(r[0]);
                                }
                                lstNotes = lstNotes.OrderBy(p => (p.clc != null ? (p.clc & 1) > 0 : false) && p.dtDone == null).ThenByDescending(p => p.mdt).ToList();

                                OnSubArchMD(1, false);
                                // The note editor's edit is cancelled only when a note was open.
                                if (sbeMd > EdMds.no) ntsCp.CancelEdit();
                            }
                            else
                            {
                                _ = Task.Run(async () =>
                                {
                                    return Alert?.Show(DlgAlert.MsgType.UnexpErr);
                                });
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Nothing is deleted here. Offline, only an alert is shown; otherwise the branch's
        /// confirmation text goes into dlgMsg and the dialog opens, and OnCtDlgClose acts on the
        /// answer.
        /// </summary>
        protected async Task OnHDDelClick()
        {
            // Warning icon markup placed at the start of every confirmation message.
            MarkupString exc = (MarkupString)"<i class=\"bi bi-exclamation-triangle-fill\"></i><i class=\"bi bi-exclamation\"></i>";
            
            if (_net.IsOnline == false)
            {
                _ = Task.Run(async () =>
                { 
                    return Alert?.Show(DlgAlert.MsgType.OfflineNotAvail);
                });
                return;
            }
            if (curDlgMd == CtDlgMd.ct && ctTab < 1)
            {
                if (edItm != null && lstNotes != null)
                {
                    BFCont edc = (BFCont)edItm;
                    // A customer whose object list is not loaded gets no dialog. Objects count
                    // only for customers.
                    if (lstObj == null && edc.tp == BFCType.Customer) return;
                    bool hasObjs = edc.tp == BFCType.Customer ? lstObj.Count > 0 : false;
                    bool hasNts = lstNotes.Count > 0;

                    // The message names the contact type and, when needed, warns what will be
                    // deleted with it. With both notes and objects present the warning reads "Alle
                    // Notizen und Objekte werden ebenso gelöscht!".
                    dlgMsg = (__builder) => {
                        __builder.AddContent( 1622, exc);
                        __builder.OpenElement( 1623, "div");
                        __builder.OpenElement( 1624, "div");
                        __builder.AddContent( 1625, "Aktuellen ");
                        __builder.AddContent( 1626, edc.tp == BFCType.Employee ? "Mitarbeiter" : (edc.tp == BFCType.Customer ? "Kunden" : "Kontakt"));
                        __builder.AddMarkupContent( 1627, " wirklich löschen?");
                        __builder.CloseElement();
                        if (hasObjs || hasNts)
                        {
                            __builder.OpenElement( 1628, "small");
                            __builder.AddMarkupContent( 1629, "<b>Vorsicht: </b> Alle ");

                            __builder.AddContent( 1630, hasNts ? "Notizen" : "");

                            __builder.AddContent( 1631, (hasNts && hasObjs) ? " und " : "");

                            __builder.AddContent( 1632, hasObjs ? "Objekte" : "");

                            __builder.AddMarkupContent( 1633, " werden ebenso gelöscht!");
                            __builder.CloseElement();
                        }
                        __builder.CloseElement();
                    };
                    // Only this branch sets the dialog buttons; the other branches keep whatever
                    // _dlg.DlgBtn already holds.
                    _dlg.DlgBtn = DlgCts.BTN.BackDel;
                    showCtDlg = true;
                }
            }
            else if (curDlgMd == CtDlgMd.ct && ctTab == 2)
            {
                dlgMsg = (__builder) =>
                {
                    __builder.AddContent( 1634, exc);
                    __builder.AddMarkupContent( 1635, "<div><div>Aktuelles Objekt löschen?</div></div>");

                };
                showCtDlg = true;
            }
            else if (curDlgMd == CtDlgMd.obj && obTab < 1)
            {
                // -1 stands for a missing notes list, so the warning shows only when at least one
                // note exists.
                int nst = lstNotes != null ? lstNotes.Count : -1;
                dlgMsg = (__builder) =>
                {
                    __builder.AddContent( 1636, exc);
                    __builder.OpenElement( 1637, "div");
                    __builder.AddMarkupContent( 1638, "<div>Aktuelles Objekt löschen?</div>");
                    if (nst > 0)
                    {
                        __builder.AddMarkupContent( 1639, "<small><b>Vorsicht:</b> Alle Notizen werden ebenso gelöscht!</small>");
                    }
                    __builder.CloseElement();
                };
                showCtDlg = true;
            }
            else if ((curDlgMd == CtDlgMd.ct && ctTab == 1)
              || (curDlgMd == CtDlgMd.obj && obTab == 1))
            {
                dlgMsg = (__builder) =>
                {
                    __builder.AddContent( 1640, exc);
                    __builder.AddMarkupContent( 1641, "<div>Aktuelle Notiz löschen?</div>");
                };
                showCtDlg = true;
            }
        }

        /// <summary>
        /// A null drs means the dialog was dismissed. Otherwise the delete runs for the same mode
        /// and tab branch that OnHDDelClick used.
        /// </summary>
        protected async Task OnCtDlgClose(int? drs)
        {
            if (drs != null)
            {
                Console.WriteLine("Dialog close, confirm");
                if (curDlgMd == CtDlgMd.ct && ctTab < 1)
                {
                    var c = await _dts.DelCts(new string[] { ((BFCont)edItm).Id });
                    if (c != null)
                    {
                        // The neighbour position is taken before the reload: the previous index,
                        // or index 0 when the first contact is deleted. Deleting index 3 gives 2;
                        // deleting index 0 gives 0, where the next contact moves up. With a single
                        // contact, or no match, it stays -1.
                        int nix = -1;
                        if (lstCt.Count > 1)
                        {
                            var ct = lstCt.FirstOrDefault(p => p.Id == ((BFCont)edItm).Id);
                            int ix = ct != null ? lstCt.IndexOf(ct) : -1;
                            nix = ix > 0 ? ix - 1 : ix;
                        }
                        await OnHDCancelClick(); //removing archiv mode and edit 
                        lstCtSel.Clear();
                        await UpdateCtList(ctFilt);
                        // The index is checked against the reloaded list, whose length can differ,
                        // before that contact is opened after 250 ms.
                        if (lstCt != null && lstCt.Count >= nix + 1 && nix > -1)
                        {
                            _ = Task.Run(async () =>
                            {
                                await Task.Delay(250);
                                OnMnItemClicked(lstCt[nix].Id, new MouseEventArgs(), false);
                            });
                        }
                        Console.WriteLine("delete success");
                    }
                    else
                    {
                        // The last service error is shown when there is one; otherwise the generic
                        // error.
                        var dte = _dts.GetLastErr();
                        _ = Task.Run(async () =>
                        {
                            return dte != null ? Alert?.ShowErr(dte.ErrMsg, 4000, true)
                                    : Alert?.Show(DlgAlert.MsgType.UnexpErr, 4000, true);
                        });
                    }
                }
                else if ((curDlgMd == CtDlgMd.ct && ctTab == 1)
                   || (curDlgMd == CtDlgMd.obj && obTab == 1))
                {
                    // Deletes the current note curNt and removes it from lstNotes by Nid.
                    var n = await _dts.DelNotes(new string[] { curNt });
                    if (n != null)
                    {
                        var dn = lstNotes.First(p => p.Nid == curNt);
                        lstNotes.Remove(dn);
                        if (ntsCp != null) ntsCp.CancelEdit();
                        StateHasChanged();
                    }
                    else
                    {
                        _ = Task.Run(async () =>
                        {
                            return Alert?.Show(DlgAlert.MsgType.UnexpErr, 4000, true);
                        });
                    }
                }
                else if ((curDlgMd == CtDlgMd.ct && ctTab == 2)
                  || (curDlgMd == CtDlgMd.obj && obTab < 1))
                {
                    // The index of the deleted object is read before it is removed. Only the
                    // object dialog selects a neighbour, and with the same rule as contacts only
                    // when other objects remain. Deleting index 0 of 3 gives nix 0, which after
                    // removal is the former index 1.
                    string sco = ((BFObj)edItm).id;
                    var o = await _dts.DelBFObjs(new string[] { sco });
                    if (o != null)
                    {
                        OnEditCancel(true);
                        lstObjSel.Clear();
                        var itdo = lstObj.First(p => p.id == sco);
                        int scoi = lstObj.IndexOf(itdo);
                        int nix = -1;
                        if (curDlgMd == CtDlgMd.obj)
                        {
                            if (scoi > 0) nix = scoi - 1;
                            else if (lstObj.Count > 1) nix = scoi;
                        }

                        // The object is removed before lstObj[nix] is read, so nix refers to the
                        // shortened list.
                        lstObj.Remove(itdo);
                        if (nix > -1) OnMnItemClicked(lstObj[nix].id, new MouseEventArgs(), false);
                    }
                    else
                    {
                        _ = Task.Run(async () =>
                        {
                            return Alert?.Show(DlgAlert.MsgType.UnexpErr, 4000, true);
                        });
                    }
                }

            }
            // The dialog is hidden after both confirmation and dismissal.
            showCtDlg = false;
        }
        /// <summary>
        /// tp 1 maps to "tel:", tp 3 to "sms:" and any other value to "mailto:". The second entry
        /// of la is used when it has more than one, otherwise the first. With hsdd true nothing is
        /// sent. Without la, a fixed mail address is passed.
        /// </summary>
        protected async Task OnDetHdBtnClick(int tp, string[] la = null, bool hsdd = false)
        {
            if (la != null)
            {
                if (hsdd == false)
                    _ = _jsRt.InvokeVoidAsync("bfapp.bfCt.onCtLinkClick", (tp == 1 ? "tel:" : (tp == 3 ? "sms:" : "mailto:")), la.Length > 1 ? la[1] : la[0]);
            }
            else
            {
                if (hsdd == false) await _jsRt.InvokeVoidAsync("bfapp.bfCt.onCtLinkClick", "mailto:", "user@mail.example");
            }
        }



    }
}

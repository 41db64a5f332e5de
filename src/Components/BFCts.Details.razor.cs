/*
 * Drives the detail and history side of a component that edits contacts (BFCont) and objects
 * (BFObj). It adds and removes contact persons, switches the main list and its sub tabs into an
 * archive view filled from IBFDatService audit calls, and fills place and postal-code fields from
 * a cached lookup. Which list or field a handler acts on is chosen by curDlgMd, the current tab
 * index (ctTab or obTab) and the edit modes edMd and sbeMd, so these must be set before the
 * handlers run. Browser history, screen size and focus go through bfapp JavaScript calls, and
 * JavaScript calls back into the JSInvokable methods to report back navigation, resizes and failed
 * links.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.JSInterop;
using System.Dynamic;
using System.Net.Http.Json;
using Zalbezo.Shared;
using Zalbezo.Shared.BKat;
using System.Text.Json;
using System.Reflection;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;
using System.ComponentModel.DataAnnotations;

namespace Zalbezo.Client.Components
{
	public partial class BFCts : ComponentBase
	{
		//services
		[Inject]
		#nullable disable
		private AuthenticationStateProvider _auth { get; set; }
		[Inject]
		private Zalbezo.Client.Service.INetInf _net { get; set; }
		[Inject]
		private IBFDatService _dts { get; set; }
		[Inject]
		private IJSRuntime _jsRt { get; set; }

		/// <summary>
		/// Blazor leaves out an attribute whose value is null, so the NoChk and Ena dictionaries
		/// remove checked and disabled while the other two set them.
		/// </summary>
		private Dictionary<string, object> InpAChk { get; } = new Dictionary<string, object> { { "checked", "true" } };
		private Dictionary<string, object> InpANoChk { get; } = new Dictionary<string, object> { { "checked", null } };
		private Dictionary<string, object> InpADis { get; } = new Dictionary<string, object> { { "disabled", "true" } };
		private Dictionary<string, object> InpAEna { get; } = new Dictionary<string, object> { { "disabled", null } };

		protected readonly List<string> defAnr = new List<string> { "Frau", "Herr", "Fam" };


		protected SelItmMd ctSelMd { get; set; } = SelItmMd.Sg;
		protected SelItmMd objSelMd { get; set; } = SelItmMd.Sg;

		protected string curSearchTxt { get; set; } = "";

		protected IList<BFCType> ctFilt = new List<BFCType>();

		protected List<string> lstCtSel { get; set; } = new List<string>();

		protected List<string> lstObjSel { get; set; } = new List<string>();

		protected bool dpNotes { get; set; } = true;

		/// <summary>
		/// Starts with tabindex -1; OnInputPlzOrt swaps in a dictionary with tabindex 0 after the
		/// first place input of two or more characters.
		/// </summary>
		protected Dictionary<string, object> inpOrtAttr { get; set; } = new Dictionary<string, object> { { "tabindex", "-1" } };

		private char olc { get; set; } = '\\';

		protected async Task OnAspAddClick()
		{
			if (AspCtx != null && edItm != null)
			{
				BFCAPers ap = new BFCAPers();
				// New ids are the highest id plus one, so an id still present is never repeated
				// after a deletion; deletion removes by id.
				int aid = ((BFCont)edItm).asp.Count > 0 ? ((BFCont)edItm).asp.Max(p => p.id) : 0;
				Console.WriteLine("New AsPers");
				ap.id = aid + 1;
				((BFCont)edItm).asp.Add(ap);
				// Each new person gets its own EditContext appended to AspCtx, and OnAspDelClick
				// matches the two by id.
				EditContext ctx = new EditContext(ap);
				AspCtx.Add(ctx);
				StateHasChanged();
				_= _jsRt.InvokeVoidAsync("bfapp.bfCt.toggleAspAcc");
			}
		}

		protected async Task OnAspDelClick( int ci)
		{
			if (AspCtx != null && edItm != null)
			{
				// The context is found through its model's id, and the person with the same id is
				// then removed from asp so contexts and persons stay in step.
				EditContext fec = AspCtx.FirstOrDefault(p => ((BFCAPers)p.Model).id == ci);
				if (fec != null)
				{
					AspCtx.Remove(fec);
					((BFCont)edItm).asp.Remove(((BFCont)edItm).asp.First(p => p.id == ci));

					StateHasChanged();
					if (Alert != null) Alert.Show(DlgAlert.MsgType.ctEdCtMsg001, 8500);
					Console.WriteLine("Deleted Asp " + ci);
				}
			}
		}

		/// <summary>
		/// Opens the archive view for whatever is showing. On the first tab (index 0) it lists
		/// audit records, either for the whole list when not editing or for the edited item when
		/// edMd is Sedm or higher. Other tabs hand over to OnSubArchMD.
		/// </summary>
		protected async Task OnHistModeStart()
		{
			if (curDlgMd == CtDlgMd.ct)
			{
				if( ctTab < 1 )
				{
					hstSel = null;
					// EdMds values are compared by order, so anything below Sedm counts as
					// browsing rather than editing.
					if( edMd < EdMds.Sedm )
					{
						showCtLoader = true;
						StateHasChanged();
						ArchMD = true;
						// The contact list is reloaded with ArchMD set and the current filter, and
						// its first entry becomes the history selection.
						await UpdateCtList( ctFilt );
						if( lstCt != null && lstCt.Count > 0 )
						{
							hstSel = lstCt.First().Id;
						}
					}
					else if (edItm != null )
					{
						lstH = await _dts.GetCtsAud( ((BFCont)edItm).Id );
						ArchMD = true;
						StateHasChanged();
					}
				}
				else if( edItm is not BFObj )
				{
					OnSubArchMD( ctTab, true);
				}
				else if( edItm != null )
				{
					// A note passes its Nid and any other object its id as the record whose notes
					// are listed.
					OnSubArchMD( ctTab, true, edItm is BFNote ? ((BFNote)edItm).Nid : ((BFObj)edItm).id );
				}
			}
			else
			{
				// On the object dialog, every tab other than the first is handled as the notes tab
				// (type 1).
				if (obTab < 1)
				{
					hstSel = null;
					if ( edMd < EdMds.Sedm)
					{
						showObjLoader = true;
						lstObjSel.Clear();
						curSearchTxt = "";
						ArchMD = true;
						StateHasChanged();
						IList<BFObj> fob = await _dts.GetObjAud();
						showObjLoader = false;
						if (fob != null)
						{
							// Objects without onm are sorted by str instead.
							lstObj = fob.OrderBy( p => p.onm != null ? p.onm : p.str).ToList();
							lstObjSel = new List<string>();
							BFObj f = lstObj.FirstOrDefault();
							hstSel = f != null ? f.id : null;
							if (lstObj.Count > 0) lstObjSel.Add( lstObj.First().id );
						}
						else
						{
							// A null result means the load failed, so archive mode is left again
							// and a load error is shown for 8500.
							ArchMD = false;
							_ = Task.Run(async () => Alert.Show(DlgAlert.MsgType.CdtEdDataLoadErr, 8500));
						}
					}
					else if ( edItm != null)
					{
						ArchMD = true;
						IList<BFObj> lob = await _dts.GetObjAud( ((BFObj)edItm).id );
						if (lob != null) lstH = lob.OrderByDescending( p => p.mdt).ToList();
						else
						{
							ArchMD = false;
							_ = Task.Run(async () => Alert.Show(DlgAlert.MsgType.CdtEdDataLoadErr, 8500));
						}
					}
					Console.WriteLine("HIST MD " + (edItm == null));
				}
				else OnSubArchMD(1, true);
			}
			
			StateHasChanged();
		}

		protected async Task OnHistItemClick(string sid)
		{
			// On the contact dialog's tab 2, a clicked history entry also becomes the single
			// selected object.
			if (curDlgMd == CtDlgMd.ct && ctTab == 2)
			{
				lstObjSel.Clear();
				lstObjSel.Add(sid);
			}
			hstSel = sid;
		}

		protected async Task OnCTTypeChange( BFCType nwtp)
		{
			if (edItm != null && edItm is BFCont)
			{
				((BFCont)edItm).tp = nwtp;
				StateHasChanged();
			}
		}

		protected async Task OnObjTypeChange(int otp)
		{
			if (edItm != null && edItm is BFObj)
			{
				((BFObj)edItm).itp = otp;
				StateHasChanged();
			}
		}

		protected async Task OnEditHelperDropDownItemClick(int tp, string val)
		{
			if (edMd != EdMds.no && tp == 1)
			{
				((BFCont)edItm).Anr = val;
				StateHasChanged();
			}
		}

		private class CtEField
		{
			public string sname { get; set; }
			public int scp { get; set; }
		}

		protected async Task OnEditFieldsChanged(KeyValuePair<string, FormCollapse.FCEditField> fld)
		{
			Console.WriteLine("oneditfields change");
		}

		/// <summary>
		/// The fetched screen mode is only logged. With fbk the browser goes back and nothing else
		/// changes. A sub page opens only in single-select mode with at least one selected item in
		/// the current list, and the result is written to the history entry as "sb" or cleared.
		/// </summary>
		public async Task OnItemDetailsToggle(bool bon = true, bool fbk = false)
		{
			int fsmd = await _jsRt.InvokeAsync<int>("bfapp.Main.getCurScreenMd");
			Console.WriteLine("ItemDetailsToggle:: smd: " + fsmd);
			if (fbk)
			{
				_= _jsRt.InvokeVoidAsync("window.history.back");
				return;
			}
			if (bon && (curDlgMd == CtDlgMd.obj ? objSelMd : ctSelMd) != SelItmMd.Mlt
				&& ((curDlgMd == CtDlgMd.ct && lstCtSel.Count > 0) || (curDlgMd == CtDlgMd.obj && lstObjSel.Count > 0)))
			{
				IsSubPg = true;
			}
			else if (!bon) IsSubPg = false;
			_= _jsRt.InvokeVoidAsync("bfapp.bfCt.setHistSub", new object[] { IsSubPg ? "sb" : null});
			StateHasChanged();
		}

		/// <summary>
		/// The order of tests matters: while the sub archive is shown and sbeMd is below Sadd, any
		/// value, even an EdMds, is turned into a string and taken as the history selection.
		/// Outside that case an EdMds sets the sub edit mode, and anything else is taken as the
		/// current note id, which also ends sub editing.
		/// </summary>
		protected async Task  OnSubMdChange(object co)
		{
			if (co == null)
			{
				curNt = null;
				sbeMd = EdMds.no;
			}
			else if (sbArchMD && sbeMd < EdMds.Sadd)
			{
				hstSel = Convert.ToString(co);
			}
			else if (co is EdMds )
			{
				sbeMd = (EdMds)co;
			}
			else
			{
				curNt = Convert.ToString(co);
				sbeMd = EdMds.no;
			}
			StateHasChanged();
		}

		/// <summary>
		/// tp 1 loads the notes audit and tp 2 the objects audit on the contact dialog; other
		/// values do nothing. With e false the lists are only cleared or the flag reset.
		/// </summary>
		protected async Task OnSubArchMD( int tp, bool e, string sid = null)
		{
			int iec = 0;
			if (tp == 1)
			{
				if(e)
				{
					lstH = null;
					hstSel = null;
					string cid = ntsCp?.curId;
					// While the notes part is editing (Sedm or higher) its current id is used;
					// otherwise the first selected contact or object is used.
					IList<BFNote> nts = await _dts.GetNotesAud(
						ntsCp?.EdMd >= EdMds.Sedm ? cid : curDlgMd == CtDlgMd.ct ? lstCtSel.First() : lstObjSel.First());
					if (nts == null)
					{
						Alert?.Show(DlgAlert.MsgType.tlmsg010, 5000);
						// On a failed load, sbArchMD stays unchanged.
						return;
					}
					lstH = nts.OrderByDescending(p => p.mdt).ToList();
				}
				else
				{
					lstH = null;
					hstSel = null;
				}
				sbArchMD = e;
				StateHasChanged();
			}
			else if (tp == 2)
			{
				if (curDlgMd == CtDlgMd.ct )
				{
					if (e)
					{
						hstSel = null;
						// When browsing, the object audit is fetched for the selected contact's
						// Id; otherwise it is fetched for the first selected object.
						if (edMd < EdMds.Sedm && lstCtSel.Count > 0)
						{
							BFCont ct = lstCt.FirstOrDefault(p => p.Id == lstCtSel.First());
							if (ct != null)
							{
								IList<BFObj> lob = await _dts.GetObjAud(ct.Id);
								if (lob != null)
								{
									lstObjSel = new List<string>();
									lstObj = lob.OrderByDescending(p => p.mdt).ToList();
								}
								else iec++;
							}
						}
						else if (lstObjSel.Count > 0)
						{
							IList<BFObj> lob = await _dts.GetObjAud(lstObjSel.First());
							if (lob != null)
							{
								lstObjSel.Clear();
								lstObj = lob.OrderByDescending(p => p.mdt).ToList();
							}
							else iec++;
						}
					}
					// iec counts failed loads. The flag changes only when none failed, and a
					// failure shows UnexpErr for 2400.
					if (sbArchMD != e && iec < 1) sbArchMD = e;
					if (iec > 0) _ = Task.Run(async () => Alert?.Show(DlgAlert.MsgType.UnexpErr, 2400));
				}
			}
		}

		public async Task OnDetailTabChange(int itb, ChangeEventArgs e = null)
		{
			if (curDlgMd == CtDlgMd.obj ) obTab = itb;
			else ctTab = itb;
			StateHasChanged();
		}


		/// <summary>
		/// Closing the lookup clears the search and, on the object dialog, reloads objects; opening
		/// it focuses the lookup text box through JavaScript.
		/// </summary>
		public async Task OnLookupToggle()
		{
			LookupOn = !LookupOn;
			if (!LookupOn)
			{
				curSearchTxt = "";
				if (curDlgMd == CtDlgMd.obj) PreLoadObjs();
			}
			else _= Task.Run(async () => await _jsRt.InvokeVoidAsync("bfapp.bfCt.setElFocus", new object[] { ".dct .header.lkm input[type=text]", 50 }));
		}

		protected async Task OnInputPlzOrt(ChangeEventArgs e, int tp)
		{
			// Lookups start at two characters after trimming, so a single letter does nothing.
			string stx = e.Value.ToString().Trim();
			if (stx.Length > 1)
			{
				if (tp == 0 && inpOrtAttr.First().Value == "-1") inpOrtAttr = new Dictionary<string, object> { { "tabindex", "0" } };
				nGmdInp = tp;
				UpdGmdRes(stx);
			}
		}

		/// <summary>
		/// gmIns and plIns keep the text that filled the cache gmBCl for the place or the
		/// postal-code field. If the new text begins with that text, ignoring case, the cache is
		/// filtered instead of asking the service. For example, after "Ba" is fetched, typing "Bad"
		/// reuses it.
		/// </summary>
		protected async Task UpdGmdRes(string stx)
		{
			string ls = nGmdInp < 1 ? gmIns : plIns;
			bool bcs = ls != null && stx.StartsWith(ls, StringComparison.CurrentCultureIgnoreCase);
			IEnumerable<Gmd> lgd = gmBCl != null && bcs ? gmBCl : await _dts.GetAtGmde(stx);
			if( edItm != null && edItm is BFCont )
			{
				// The raw text is written to the edited contact on every call, whether or not a
				// match is found.
				if (nGmdInp < 1) ((BFCont)edItm).Ort = stx;
				else ((BFCont)edItm).Plz = stx;
			}
			if (lgd != null && lgd.Count() > 0)
			{
				if (!bcs)
				{
					// gmBCl now holds results for this field only, so the other field's prefix
					// is dropped.
					if (nGmdInp < 1) { gmIns = stx; plIns = null; }
					else { plIns = stx; gmIns = null; }
				}
				gmBCl = lgd;
				// Places match anywhere in the name ignoring case, postal codes only from the
				// start, and results are sorted by name.
				gmRes = gmBCl.Where(p => nGmdInp < 1 ? p.gnm.Contains(stx, StringComparison.CurrentCultureIgnoreCase) : p.plz.StartsWith(stx)).OrderBy(p => p.gnm);
				StateHasChanged();
				// Opens the dropdown and refocuses the input without waiting for either JavaScript
				// call.
				_ = _jsRt.InvokeVoidAsync("bfapp.bfCt.openInputDropDown", new object[] { true, 10, nGmdInp < 1 ? "#edOrt button" : "#edPlz button" });
				_ = _jsRt.InvokeVoidAsync("bfapp.bfCt.setElFocus", new object[] { nGmdInp < 1 ? "#edOrt input" : "#edPlz input", 30 });
			}
			else StateHasChanged();
		}

		protected async Task OnGmdResClick(string sgm, string plz)
		{
			if( edItm != null)
			{
				// The chosen entry is matched on both name and postal code, then copied into the
				// contact's Ort and Plz or the object's ort and plz.
				Gmd gmd = gmRes.FirstOrDefault(p => p.gnm == sgm && p.plz == plz);
				if (edItm is BFCont)
				{
					BFCont ce = (BFCont)edItm;
					ce.Ort = gmd.gnm;
					ce.Plz = gmd.plz;
				}
				else if (edItm is BFObj)
				{
					BFObj oe = (BFObj)edItm;
					oe.ort = gmd.gnm;
					oe.plz = gmd.plz;
				}
			}
		}

		protected async Task OnExportPg()
		{
			exPg = true;
			StateHasChanged();
		}

		public async Task OnSearchTxtInput(ChangeEventArgs e)
		{
			curSearchTxt = e.Value == null ? "" : e.Value.ToString();
			// On the object dialog, every change of the search text reloads the objects through
			// PreLoadObjs.
			if (curDlgMd == CtDlgMd.obj) PreLoadObjs();
		}

		public async Task OnCalOpen()
		{
			if (lstCtSel.Count > 0)
			{
				// Only the first selected contact is passed to OnCtCalOpen, and an id not found in
				// lstCt does nothing.
				BFCont ccn = lstCt.FirstOrDefault(p => p.Id == lstCtSel[0]);
				if (ccn != null) OnCtCalOpen.InvokeAsync(ccn);
			}
		}

		/// <summary>
		/// The alert is picked from the start of tg, ignoring case: "t..." gives CtMsgExLErr002,
		/// "ma..." gives CtMsgExLErr001, and anything else gives CtMsgExLErr003, with ct passed
		/// along for the message.
		/// </summary>
		[JSInvokable]
		public async Task OnQBtnLinkFailed(string tg, string ct)
		{
			Console.WriteLine("QB Link Failed to open: " + tg + ct);
			if( Alert != null)
				Alert.Show(
					tg.Substring(0, 1).ToLower() == "t" ? DlgAlert.MsgType.CtMsgExLErr002 : tg.Substring(0,2).ToLower() == "ma" ? DlgAlert.MsgType.CtMsgExLErr001 : DlgAlert.MsgType.CtMsgExLErr003,
					0, false, ct);
		}

		/// <summary>
		/// smd must parse as an integer screen mode. The history state from JavaScript is read as a
		/// JsonElement, and a sub marker is taken from its "sub" property only when it has more
		/// than one property.
		/// </summary>
		[JSInvokable]
		public async Task OnScreenSizeChanged(string smd)
		{
			Console.WriteLine(":: OnScreenSize() => mode:: " + smd);
			int imd = Convert.ToInt32(smd.Trim());
			object ps = await _jsRt.InvokeAsync<object>("bfapp.bfCt.getCurHistState");
			string ssb = null;
			JsonElement jh = (JsonElement)ps;
			if (jh.EnumerateObject().Count() > 1)
			{
				jh = jh.GetProperty("sub");
				ssb = jh.GetString();
			}
			// A detail sub page is only kept on the single-pane screen mode; on any other size the sub
			// marker is cleared and the history entry is replaced with the list route.
			if (ssb != null && imd != (int)DispMode.SinglePane)
			{
				IsSubPg = false;
				await _jsRt.InvokeVoidAsync("bfapp.bfCt.setHistSub", null);
				_ = _jsRt.InvokeVoidAsync("bfapp.bfCt.replaceHist", curDlgMd == CtDlgMd.ct ? "bfcts" : "bfobj");
				StateHasChanged();
			}
			else if (!IsSubPg && imd == (int)DispMode.SinglePane)
			{
				// On returning to single pane without a sub page while the main or sub edit mode
				// is active, the detail view is reopened.
				if (edMd > EdMds.no || sbeMd > EdMds.no) OnItemDetailsToggle(true);
			}
		}

		/// <summary>
		/// Returns true while either edit mode is active, and in that case also shows tlmsg004 for
		/// 2400.
		/// </summary>
		[JSInvokable]
		public bool GetIsModal()
		{
			bool isad = edMd != EdMds.no || sbeMd != EdMds.no;
			if (isad && Alert != null) Alert.Show(DlgAlert.MsgType.tlmsg004, 2400);
			return isad;
		}

		/// <summary>
		/// A history entry with a sub marker only toggles the detail view on single pane, or clears
		/// the marker elsewhere. Every other case ends in OnHDCancelClick(true), including a sub
		/// page on a wider layout (after IsSubPg is reset) or no screen mode being returned.
		/// </summary>
		[JSInvokable]
		public async Task OnBrowserBtn(string starg, string ssb = null)
		{
			Console.WriteLine("BFCts::OnBrowser Btn - target:" + starg + " sbpg " + ssb);
			int? imd = await _jsRt.InvokeAsync<int?>("bfapp.Main.getCurScreenMd");

			// With a sub page open and no sub marker in the history entry, Back on the single-pane layout closes the
			// detail view instead of cancelling the edit.
			if (IsSubPg && ssb == null)
			{
				if (imd != null)
				{
					if (imd == (int)DispMode.SinglePane)
					{
						OnItemDetailsToggle(!IsSubPg);
						return;
					}
					else IsSubPg = false;
				}
			}
			else if(ssb != null)
			{
				if (imd == (int)DispMode.SinglePane) OnItemDetailsToggle(!IsSubPg);
				else _ = _jsRt.InvokeVoidAsync("bfapp.bfCt.setHistSub", null);
				return;
			}
			OnHDCancelClick(true);
		}
	}
}

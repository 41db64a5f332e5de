/*
 * Declares the contracts the client works through: IBFDatService for contacts, notes, objects,
 * calendar items, catalogues and map areas and trees; IBFImgService for tree photos;
 * IBFPubWebService for catalogue reads; and IBFLazyJS with its single InitLazy. AddBFServices in
 * Program binds each one to a scoped implementation, so a component gets the same instance as
 * every other component in its scope.
 */
using Zalbezo.Shared;
using Zalbezo.Shared.BKat;
using Zalbezo.Shared.Gis;

namespace Zalbezo.Client
{
    public interface IBFDatService
    {
        void OnlChanged(bool iso);
        /// <summary>
        /// The default scope is Service.DatScope.Cts cast to int, so a call without an argument
        /// asks for that scope's last error.
        /// </summary>
        DatErr GetLastErr(int dtscp = (int)Service.DatScope.Cts);
        Task<IList<BFCont>> GetAllCts(IList<BFCType> flt = null);
        Task<IList<BFCont>> GetCtsAud(string sid = null);
        Task<IList<BFCont>> RestoreCts(string cts);
        /// <summary>
        /// The server answers with the saved contacts, and any sent with an id starting with N come
        /// back with a new K-, P- or M- number, so callers take ids from the result.
        /// </summary>
        Task<IList<BFCont>> UpdateCts(IList<BFCont> upl);
        Task<IList<string>> DelCts(IList<string> cts);
        Task<BFCAPers> UpdCtAsp(BFCAPers ap);
        Task<IList<BFUGroup>> GetMAGroups();
        Task<IList<BFNote>> GetBFNotes(string sid);
        Task<IList<BFNote>> UpdateNotes(IList<BFNote> upl);
        Task<IList<BFNote>> GetNotesAud(string sid = null);
        Task<IList<string>> DelNotes(IList<string> nls);
        Task<IList<BFObj>> GetBFObj(IList<string> ofl = null);
        Task<IList<BFObj>> UpdateBFObjs(IList<BFObj> upl);
        Task<IList<string>> DelBFObjs(IList<string> ols);
        Task<IList<BFObj>> GetObjAud(string sid = null);
        Task<IList<BFTLnItem>> GetBFCalData(BFTLScope scp);
        Task<IList<BFTLnItem>> GetCalAud(string ctid = null);
        Task<IList<BFTLnItem>> UpdateCalItems(IList<BFTLnItem> tm);
        Task<IList<string>> DelCalItems(IEnumerable<BFTLnItem> lit);
        Task<IList<BFObjType>> GetObjTypes();
        Task<IEnumerable<Gmd>> GetAtGmde(string tx);
        Task<IList<BFArt>> GetSpeByKat(SPKat kt);
        Task<IList<MSKat>> GetMSKat(string nmid);
        Task<FlaeGCl> GetBEVFlaeByPt(float[] pt);
        Task<FlaeGCl> UpdKFlae(FlaeGCl gc);
        Task<FlaeGCl> GetFlae(float[] tc = null, float[] bc = null);
        Task<TreeGCl> GetTreeGCl(float[] tp = null, float[] bp = null);
        Task<TreeGCl> UpdTreeGCl(TreeGCl cl);
        Task<object> ExpFl(string sid, int fopt);
    }

    public interface IBFImgService
    {
        Task<IList<WebThumb>> GetWebThumbsAsync(string sid = null, double[] cbx = null);
        Task<string> GetFullImage(bool IsAuth, string siid);
        Task<string> CreateNewImg(WebThumb img);
        Task<bool> UpldImg(object caller, WebThumb img);
        Task<bool?> DeleteImage(IList<string> idxs);
    }

    public interface IBFPubWebService
    {
        Task<IList<BFBFam>> GetBFamAll();
        /// <summary>
        /// IBFDatService declares the same method; the catalogue controller serves the same species
        /// list without sign-in under api/pdt and with it under api/data.
        /// </summary>
        Task<IList<BFArt>> GetSpeByKat(SPKat kt);
        Task<IList<BFCtv>> GetSortenBySpe(string sid);
    }

    public interface IBFLazyJS
    {
        Task InitLazy(int idel = 1000);
    }
}

/*
 * Declares a client-side cache contract: members check, read, update and remove data by DatScope,
 * keep calendar item lists apart under BFTLScope, and expose the BFCont list, a role and options.
 */
using Microsoft.JSInterop;
using Zalbezo.Shared;
using Zalbezo.Shared.BKat;
using System.Reflection.Metadata;

namespace Zalbezo.Client.Service
{
    public interface IBFCacheService
    {
        IList<BFCont> lstCts { get; set; }
        string Role { get; }
        BFCSOpt sOpt { get; }
          
        public bool CheckData(DatScope scp);
        /// <summary>
        /// A call with only a scope binds to the one-parameter overload above, since C# prefers the
        /// candidate needing no default argument.
        /// </summary>
        public bool CheckData(DatScope scp,object ctid = null);
        public bool CheckCalData(BFTLScope scp);
        public Task<bool> UpdateLDt(DatScope scp, object dt,object ctid=null);
        public Task<bool> UpdateCalData(BFTLScope scp, IList<BFTLnItem> lst);
        public Task RemoveFromLocal(DatScope sc, object dt);
        public object Get(DatScope scp);
        public object Get(DatScope scp,object cot);
        public IList<BFTLnItem> GetCal(BFTLScope scp);
        public void ItemUpdate(DatScope scp, object dt);
    }
    public enum LMode
    {
        all,
        ctid
    }
}

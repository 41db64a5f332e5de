/*
 * Keys that pick which cached data set the cache service checks, stores and returns.
 */
namespace Zalbezo.Client.Service
{

  public enum DatScope
  {
    Cts = 0,
    Obj = 1,
    MAKat = 2,
    MAGrp = 3,
    Nts = 4,
    Cal = 5,
    OTp = 6,
    BotFam = 7,
    Spec = 8,
    Ctv = 9,
    MSCat = 10
  }

}

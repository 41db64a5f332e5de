/*
 * Two enums whose values are each distinct powers of two, so they combine bitwise.
 */
namespace Zalbezo.Client.Data
{
  public enum  MAEbr : int
  {
    MAGr = 1,
    Cal = 2,
    Msn = 4,
    Ktr = 8
  }
  public enum SPWTypes: int
  {
    Tree = 1,
    DwTree = 2,
    Shrub = 8,
    DwShrub = 16,
    Cli = 64,
    PHrb = 128
  }
}

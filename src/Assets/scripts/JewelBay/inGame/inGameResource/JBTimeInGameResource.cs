/*
 * Time resource whose win step count is always zero.
 */
namespace Assets.scripts.JewelBay.inGame.inGameResource {

  public class JBTimeInGameResource : InGameResourceTime {
    public override int getWinStepCount() {
      return 0;
    }
  }
}

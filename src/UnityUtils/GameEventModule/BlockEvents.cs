/*
 * Event name and argument key string constants for the block spawn event.
 */
namespace UnityUtils.GameEventModule
{
  public static class BlockEvents
  {
    public static class BlockSpawn
    {
      public const string name = "Block.Spawn";
      public static class Args
      {
        public const string blockView = "blockView";
      }
    }
  }
}

/*
 * Name and argument key constants for showing and hiding an in-game blob, with event names
 * separated by a dot.
 */
namespace UnityUtils.GameEventModule
{
  public static class InGameEvents
  {
    public static class ShowInGameBlob
    {
      public const string name = "InGameBlob.show";

      public static class Args
      {
        public const string lvlTitle = "lvlTitle";
        public const string blobName = "blobName";
        public const string blobType = "blobType";
        /// <summary>
        /// The key string is controllerType, without the blob prefix that the field name carries.
        /// </summary>
        public const string blobControllerType = "controllerType";
        public const string blobControllerName = "controllerName";
      }
    }

    /// <summary>
    /// These argument keys repeat ShowInGameBlob's strings exactly, so the same keys serve both
    /// events.
    /// </summary>
    public static class HideInGameBlob
    {
      public const string name = "InGameBlob.hide";

      public static class Args
      {
        public const string lvlTitle = "lvlTitle";
        public const string blobName = "blobName";
        public const string blobType = "blobType";
        public const string blobControllerType = "controllerType";
        public const string blobControllerName = "controllerName";
      }
    }
  }
}

/*
 * Event name and argument key constants for changes in currency value and for resource
 * restoration.
 */
namespace UnityUtils.GameEventModule
{
  public static class GEMEvents
  {
    public static class InAppCurrencyValueChanged
    {
      public const string Name = "InAppCurrencyValueChanged";

      public static class Args
      {
        public const string ResourceName = "ResourceName";
        public const string Delta = "Delta";
      }
    }

    /// <summary>
    /// Declares only a Name; no argument keys exist for this event.
    /// </summary>
    public static class ResorceRestored
    {
      public const string Name = "ResorceRestored";
    }
  }
}

/*
 * Adjust SDK environments; Sandbox is first, so it is the default value.
 */
namespace com.adjust.sdk
{
  public enum AdjustEnvironment
  {
    Sandbox,
    Production
  }
}

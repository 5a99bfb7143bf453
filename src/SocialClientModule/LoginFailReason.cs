/*
 * Login outcome codes with explicit values; SUCCESS is 2, so the default 0 is USER_CANCELLED.
 */
namespace SocialClientModule
{
  public enum LoginFailReason
  {
    USER_CANCELLED = 0,
    UNKNOWN = 1,
    SUCCESS = 2,
    NETWORK_ERROR = 3
  }
}

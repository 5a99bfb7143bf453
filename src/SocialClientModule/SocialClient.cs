/*
 * Width and height pair for pictures, and enum values naming optional social client capabilities.
 */
namespace SocialClientModule
{
  public struct PictureDataSize
  {
    public int Width;
    public int Height;
  }

  public enum SocialClientCapability
  {
    MULTIPLE_INVITE,
    POST_TO_PAGE,
  }
}

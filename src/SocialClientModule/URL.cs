namespace SocialClientModule
{
    /// <summary>
    /// Hosts that wall posts link to: CDN serves the post pictures, FB_BASE the Facebook Open Graph
    /// pages and their pictures.
    /// </summary>
    public static class URL
    {
        public const string CDN = "http://cdn.game-host.example";
        public const string FB_BASE = ConstantsModel.FBHostURL;
    }
}

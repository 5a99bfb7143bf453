namespace SocialClientModule
{
	/// <summary>
	/// An image attached to a wall post: its address (a url, or a photo id on networks that host
	/// the image) and its caption.
	/// </summary>
	public class AppImageLink
	{
		public string link;
		public string caption;

		public AppImageLink(string link, string caption)
		{
			this.link = link;
			this.caption = caption;
		}
	}
}

/*
 * Holds the display name, image file name and link of one ad.
 */
namespace Ads
{
	public class Ad
	{
		public string ImageName { get; set; }
		public string Name { get; set; }
		public string Url { get; set; }
	}
}

/*
 * Names a feature and gives Applicable as an int, not a bool.
 */
namespace Bravatec.Xamarin.Forms
{
	public class CheckMultiUserFeatureResult
	{
		public string FeatureName { get; set; }
		public int Applicable { get; set; }
	}
}

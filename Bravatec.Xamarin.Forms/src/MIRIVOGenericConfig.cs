namespace Bravatec.Xamarin.Forms
{
	/// <summary>
	/// A MIRIVO generic configuration row. DataManager only keeps a list of these; no caller reads a member yet.
	/// </summary>
	public class MIRIVOGenericConfig
	{
	}
}

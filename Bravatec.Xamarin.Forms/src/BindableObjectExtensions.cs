using Xamarin.Forms;

namespace Bravatec.Xamarin.Forms
{
	public static class BindableObjectExtensions
	{
		/// <summary>
		/// Binds a property to a path on the BindingContext and hands the object back, so views can be built inline
		/// </summary>
		public static T Bind<T>(this T bindable, BindableProperty property, string path) where T : BindableObject
		{
			// The path resolves against whatever BindingContext is set, now or later. A wrong path
			// fails silently instead of throwing.
			bindable.SetBinding(property, path);
			return bindable;
		}
	}
}

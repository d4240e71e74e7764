using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Bravatec.Xamarin.Forms
{
	/// <summary>
	/// Base for bindable data objects: raises PropertyChanged when a setter calls OnPropertyChanged
	/// </summary>
	public class NotifyChangedProperty : INotifyPropertyChanged
	{
		/// <summary>
		/// Raised only through OnPropertyChanged. Plain auto-properties in subclasses never raise
		/// it.
		/// </summary>
		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Tells bindings that a property has changed
		/// </summary>
		/// <param name="propertyName">Name of the property, defaults to the calling member</param>
		protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
		{
			// The ?. reads the delegate once, so an unsubscribe between the check and the call
			// cannot cause a null dereference. With no subscribers, nothing happens.
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
	}
}

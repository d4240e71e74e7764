using Xamarin.Forms;

namespace Bravatec.Xamarin.Forms.MarkupExtensions
{
	/// <summary>
	/// Fluent helpers for views built in code: bindings to a path of the BindingContext and the grid cell a view sits in.
	/// Each returns the object it was called on, so calls can be chained inside collection initializers.
	/// </summary>
	public static class MarkupViewExtensions
	{
		/// <summary>
		/// The path is resolved against the label's BindingContext. The same label is returned so
		/// calls can be chained.
		/// </summary>
		public static T BindingText<T>(this T label, string path) where T : Label
		{
			label.SetBinding(Label.TextProperty, path);
			return label;
		}

		public static T BindingTextColour<T>(this T label, string path) where T : Label
		{
			label.SetBinding(Label.TextColorProperty, path);
			return label;
		}

		public static T BindingBackgroundColor<T>(this T element, string path) where T : VisualElement
		{
			element.SetBinding(VisualElement.BackgroundColorProperty, path);
			return element;
		}

		/// <summary>
		/// Runs the handler whenever the BindingContext of the object changes (the event itself cannot be chained by its own name).
		/// </summary>
		public static T WhenBindingContextChanged<T>(this T bindable, System.EventHandler handler) where T : BindableObject
		{
			// The handler stays subscribed for the object's lifetime, because this helper never
			// removes it.
			bindable.BindingContextChanged += handler;
			return bindable;
		}

		public static ColumnDefinition BindingWidth(this ColumnDefinition column, string path)
		{
			column.SetBinding(ColumnDefinition.WidthProperty, path);
			return column;
		}

		/// <summary>
		/// Both indices default to 0, so a call with no arguments puts the view in the top-left
		/// cell.
		/// </summary>
		public static T SetGridPosition<T>(this T view, int columnIndex = 0, int rowIndex = 0) where T : View
		{
			Grid.SetColumn(view, columnIndex);
			Grid.SetRow(view, rowIndex);
			return view;
		}

		/// <summary>
		/// Spans default to 1. For example, Span(2) covers two columns and one row.
		/// </summary>
		public static T Span<T>(this T view, int colSpan = 1, int rowSpan = 1) where T : View
		{
			Grid.SetColumnSpan(view, colSpan);
			Grid.SetRowSpan(view, rowSpan);
			return view;
		}
	}
}

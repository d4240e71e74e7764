// Stand-in for the Xamarin.Forms package (not served by the package feeds here).
// Button: text and looks are held; SendClicked is how the host (or a test) presses it.
using System;

namespace Xamarin.Forms
{
    public class Button : View
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(Button), null);

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public Color TextColor { get; set; } = Color.Default;
        public double FontSize { get; set; } = 14.0;
        public string FontFamily { get; set; }
        public FontAttributes FontAttributes { get; set; }
        public Color BorderColor { get; set; } = Color.Default;
        public double BorderWidth { get; set; } = -1;
        public int CornerRadius { get; set; } = -1;
        public int BorderRadius
        {
            get { return CornerRadius; }
            set { CornerRadius = value; }
        }

        public event EventHandler Clicked;
        public event EventHandler Pressed;

        /// <summary>Presses the button (Pressed, then Clicked). A disabled or hidden button does nothing.</summary>
        public void SendClicked()
        {
            if (!IsEnabled || !IsVisible)
                return;
            Pressed?.Invoke(this, EventArgs.Empty);
            Clicked?.Invoke(this, EventArgs.Empty);
        }
    }
}

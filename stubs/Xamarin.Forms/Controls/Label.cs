// Stand-in for the Xamarin.Forms package (not served by the package feeds here).
// Label, Span and FormattedString as plain bindable objects: text and looks are held, nothing is drawn.
using System.Collections.ObjectModel;
using System.Linq;

namespace Xamarin.Forms
{
    [System.Flags]
    public enum TextDecorations
    {
        None = 0,
        Underline = 1,
        Strikethrough = 2,
    }

    public class Label : View
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(Label), null);
        public static readonly BindableProperty FormattedTextProperty = BindableProperty.Create(nameof(FormattedText), typeof(FormattedString), typeof(Label), null);
        public static readonly BindableProperty TextColorProperty = BindableProperty.Create(nameof(TextColor), typeof(Color), typeof(Label), Color.Default);
        public static readonly BindableProperty FontSizeProperty = BindableProperty.Create(nameof(FontSize), typeof(double), typeof(Label), 14.0);
        public static readonly BindableProperty FontFamilyProperty = BindableProperty.Create(nameof(FontFamily), typeof(string), typeof(Label), null);

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public FormattedString FormattedText
        {
            get { return (FormattedString)GetValue(FormattedTextProperty); }
            set { SetValue(FormattedTextProperty, value); }
        }

        public Color TextColor
        {
            get { return (Color)GetValue(TextColorProperty); }
            set { SetValue(TextColorProperty, value); }
        }

        public double FontSize
        {
            get { return (double)GetValue(FontSizeProperty); }
            set { SetValue(FontSizeProperty, value); }
        }

        public string FontFamily
        {
            get { return (string)GetValue(FontFamilyProperty); }
            set { SetValue(FontFamilyProperty, value); }
        }

        /// <summary>
        /// From here on, Label's properties are plain ones, unlike Xamarin.Forms, where each is a
        /// BindableProperty, so setting them raises no change notice.
        /// </summary>
        public FontAttributes FontAttributes { get; set; }
        public TextAlignment HorizontalTextAlignment { get; set; }
        public TextAlignment VerticalTextAlignment { get; set; }
        public TextAlignment XAlign
        {
            get { return HorizontalTextAlignment; }
            set { HorizontalTextAlignment = value; }
        }
        public LineBreakMode LineBreakMode { get; set; } = LineBreakMode.WordWrap;
        public int MaxLines { get; set; } = -1;
        public double LineHeight { get; set; } = -1;
        public Thickness Padding { get; set; }
    }

    public class Span : BindableObject
    {
        /// <summary>
        /// Span's properties are plain here, whereas in Xamarin.Forms Text and the others are
        /// bindable, so setting them raises no PropertyChanged.
        /// </summary>
        public string Text { get; set; }
        public Color TextColor { get; set; } = Color.Default;
        public Color ForegroundColor
        {
            get { return TextColor; }
            set { TextColor = value; }
        }
        public double FontSize { get; set; } = 14.0;
        public string FontFamily { get; set; }
        public FontAttributes FontAttributes { get; set; }
        public TextDecorations TextDecorations { get; set; }
    }

    public class FormattedString
    {
        public ObservableCollection<Span> Spans { get; } = new ObservableCollection<Span>();

        public static implicit operator FormattedString(string text)
        {
            var formatted = new FormattedString();
            formatted.Spans.Add(new Span { Text = text });
            return formatted;
        }

        public override string ToString()
        {
            return string.Concat(Spans.Select(s => s.Text));
        }
    }
}

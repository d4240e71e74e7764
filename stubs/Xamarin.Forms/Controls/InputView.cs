// Stand-in for the Xamarin.Forms package (not served by the package feeds here).
// Entry and Editor: Text raises TextChanged (old and new text); the host types by setting Text and
// ends the input with SendCompleted. Keyboards are only described.
using System;

namespace Xamarin.Forms
{
    public class TextChangedEventArgs : EventArgs
    {
        public TextChangedEventArgs(string oldTextValue, string newTextValue)
        {
            OldTextValue = oldTextValue;
            NewTextValue = newTextValue;
        }

        public string OldTextValue { get; private set; }
        public string NewTextValue { get; private set; }
    }

    [Flags]
    public enum KeyboardFlags
    {
        None = 0,
        CapitalizeSentence = 1,
        Spellcheck = 2,
        Suggestions = 4,
    }

    public class Keyboard
    {
        public static Keyboard Default { get; } = new Keyboard();
        public static Keyboard Text { get; } = new Keyboard();
        public static Keyboard Numeric { get; } = new Keyboard();
        public static Keyboard Email { get; } = new Keyboard();
        public static Keyboard Telephone { get; } = new Keyboard();

        /// <summary>A keyboard with these options; there is no on-screen keyboard here.</summary>
        public static Keyboard Create(KeyboardFlags flags)
        {
            return new Keyboard();
        }
    }

    public class InputView : View
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(InputView), null,
            BindingMode.TwoWay, propertyChanged: (b, o, n) => ((InputView)b).TextChanged?.Invoke(b, new TextChangedEventArgs((string)o, (string)n)));

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public string Placeholder { get; set; }
        public Color PlaceholderColor { get; set; } = Color.Default;
        public Color TextColor { get; set; } = Color.Default;
        public double FontSize { get; set; } = 14.0;
        public string FontFamily { get; set; }
        public FontAttributes FontAttributes { get; set; }
        public Keyboard Keyboard { get; set; } = Keyboard.Default;
        public int MaxLength { get; set; } = int.MaxValue;
        public bool IsSpellCheckEnabled { get; set; } = true;

        public event EventHandler<TextChangedEventArgs> TextChanged;
        public event EventHandler Completed;

        /// <summary>Ends the input, as the keyboard's return key does.</summary>
        public void SendCompleted()
        {
            if (IsEnabled)
                Completed?.Invoke(this, EventArgs.Empty);
        }
    }

    public class Entry : InputView
    {
        public TextAlignment HorizontalTextAlignment { get; set; }
    }

    public class Editor : InputView
    {
    }
}

/*
 * Turns an image into a tappable checkbox that shows one of two embedded images according to
 * IsChecked. A tap flips IsChecked and then calls FireCheckChange, which raises OnCheckChanged and
 * runs CheckedCommand with CheckedCommandParameter when the command allows it. Setting IsChecked
 * in code or through a binding swaps the image but triggers neither the event nor the command.
 */
using System;
using Xamarin.Forms;

namespace Bravatec.Xamarin.Forms.Controls
{
    public class Checkbox : Image
    {
        public class CheckChangedArgs : EventArgs
        {
            public bool IsChecked { get; set; }
        }

        public event EventHandler OnCheckChanged;

        private readonly ImageSource CheckedImageSource =  ImageSource.FromResource("Bravatec.Xamarin.Forms.Images.checkedCheckbox.png");
        private readonly ImageSource UncheckedImageSource = ImageSource.FromResource("Bravatec.Xamarin.Forms.Images.uncheckedCheckbox.png");

        /// <summary>
        /// Two-way by default, so a tap pushes the new state back to a bound source. A binding sets
        /// the value without going through the IsChecked setter, so this changed callback is what
        /// swaps the image in that case.
        /// </summary>
        public static BindableProperty IsCheckedProperty =
            BindableProperty.Create("IsChecked", typeof(bool), typeof(Checkbox), false, BindingMode.TwoWay,
                propertyChanged: (bindable, oldValue, newValue) =>
                {
                    var checkbox = (Checkbox)bindable;
                    checkbox.Source = (bool)newValue ? checkbox.CheckedImageSource : checkbox.UncheckedImageSource;
                });

        public static BindableProperty CheckedCommandProperty =
            BindableProperty.Create("CheckedCommand", typeof(System.Windows.Input.ICommand), typeof(Checkbox), null, BindingMode.OneWay);

        public static BindableProperty CheckedCommandParameterProperty = BindableProperty.Create("CheckedCommandParameter", typeof(object), typeof(Checkbox), null, BindingMode.OneWay);

        public object CheckedCommandParameter
        {
            get => this.GetValue(CheckedCommandParameterProperty);
            set => this.SetValue(CheckedCommandParameterProperty, value);
        } 
        public System.Windows.Input.ICommand CheckedCommand
        {
            get => (System.Windows.Input.ICommand)GetValue(CheckedCommandProperty);
            set => SetValue(CheckedCommandProperty, value);
        }

        public bool IsChecked
        {
            get => (bool)GetValue(IsCheckedProperty);
            set
            {
                // Assigning Source here as well covers a value equal to the current one, where the
                // changed callback does not run.
                SetValue(IsCheckedProperty, value);
                if (value)
                {
                    Source = CheckedImageSource;
                }
                else
                {
                    Source = UncheckedImageSource;
                }
            }
        }

        /// <summary>
        /// Passes a CheckChangedArgs, so handlers must cast the plain EventArgs to read IsChecked.
        /// </summary>
        public void FireCheckChange()
        {
            if (OnCheckChanged != null)
                OnCheckChanged(this, new CheckChangedArgs { IsChecked = this.IsChecked });
            var command = CheckedCommand;
            if (command != null && command.CanExecute(CheckedCommandParameter))
                command.Execute(CheckedCommandParameter);
        }

        



        public Checkbox()
        {
            Source = UncheckedImageSource;
            // The toggle happens before FireCheckChange, so handlers and the command see the new
            // state.
            GestureRecognizers.Add(new TapGestureRecognizer{Command = new Command(() => { IsChecked =!IsChecked; FireCheckChange(); })});
        }

    }

    
}

// Stand-in for the Xamarin.Forms package (not served by the package feeds here).
// Gesture recognizers: a tap is sent by the host with SendTapped (Tapped, then the Command);
// pinch and pan only carry their events, as nothing here can pinch.
using System;
using System.Windows.Input;

namespace Xamarin.Forms
{
    public enum GestureStatus
    {
        Started = 0,
        Running = 1,
        Completed = 2,
        Canceled = 3,
    }

    public class GestureRecognizer : Element, IGestureRecognizer
    {
    }

    public class TapGestureRecognizer : GestureRecognizer
    {
        public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(TapGestureRecognizer), null);
        public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(TapGestureRecognizer), null);

        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }

        public object CommandParameter
        {
            get { return GetValue(CommandParameterProperty); }
            set { SetValue(CommandParameterProperty, value); }
        }

        public int NumberOfTapsRequired { get; set; } = 1;

        public event EventHandler Tapped;

        /// <summary>A tap on the view this recognizer is attached to: Tapped (sender is the view), then the Command.
        /// A disabled view takes no taps.</summary>
        public void SendTapped(View sender)
        {
            if (sender != null && !sender.IsEnabled)
                return;
            Tapped?.Invoke(sender, EventArgs.Empty);
            var command = Command;
            if (command != null && command.CanExecute(CommandParameter))
                command.Execute(CommandParameter);
        }
    }

    public class PinchGestureUpdatedEventArgs : EventArgs
    {
        public PinchGestureUpdatedEventArgs(GestureStatus status, double scale, Point origin)
        {
            Status = status;
            Scale = scale;
            ScaleOrigin = origin;
        }

        public GestureStatus Status { get; private set; }
        public double Scale { get; private set; }
        public Point ScaleOrigin { get; private set; }
    }

    public class PinchGestureRecognizer : GestureRecognizer
    {
        public event EventHandler<PinchGestureUpdatedEventArgs> PinchUpdated;
    }

    public class PanUpdatedEventArgs : EventArgs
    {
        public PanUpdatedEventArgs(GestureStatus type)
        {
            StatusType = type;
        }

        public GestureStatus StatusType { get; private set; }
    }

    public class PanGestureRecognizer : GestureRecognizer
    {
        public event EventHandler<PanUpdatedEventArgs> PanUpdated;
    }
}

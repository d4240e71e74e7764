// Stand-in for the Xamarin.Forms package (not served by the package feeds here).
// Menu items (a cell's context actions) and toolbar items; the host chooses one with Activate.
using System;
using System.Windows.Input;

namespace Xamarin.Forms
{
    public enum ToolbarItemOrder
    {
        Default,
        Primary,
        Secondary,
    }

    public class MenuItem : Element
    {
        public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(MenuItem), null);

        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }

        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(MenuItem), null);

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public bool IsDestructive { get; set; }

        /// <summary>Chooses the item: its Command runs.</summary>
        public virtual void Activate()
        {
            var command = Command;
            if (command != null && command.CanExecute(null))
                command.Execute(null);
        }
    }

    public class ToolbarItem : MenuItem
    {
        readonly Action activated;

        /// <summary>The icon, order and priority only place the item on a device's toolbar.</summary>
        public ToolbarItem(string name, string icon, Action activated, ToolbarItemOrder order = ToolbarItemOrder.Default, int priority = 0)
        {
            Text = name;
            this.activated = activated;
        }

        public override void Activate()
        {
            base.Activate();
            activated?.Invoke();
        }
    }
}

/*
 * Builds a single-column form grid from a list of entry items, placing each item's caption label
 * directly above its input view. A caption gets a trailing colon when it lacks one and " *" when
 * the item is required. A null list leaves the grid empty and hidden.
 */
using System.Collections.Generic;
using Bravatec.Xamarin.Forms;
using Plugin.Calendars.Abstractions;
using Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
    public class DataGrid : Grid
    {
        private DataManager DataManager;

        public DataGrid(DataManager dataManager, List<EntryItem> entryItems)
        {
            DataManager = dataManager;
            BackgroundColor = Color.Transparent;
            ColumnDefinitions = new ColumnDefinitionCollection()
            {
                new ColumnDefinition() {Width = new GridLength(1, GridUnitType.Star)}
            };

            // Passing null gives an empty, invisible grid rather than an error.
            if (entryItems == null)
            {
                IsVisible = false;
                return;
            }

            foreach (EntryItem item in entryItems)
            {
                // Example: Name "Email" with Required true gives "Email: *". "Phone: " trims to
                // end in a colon, so it is shown unchanged as "Phone: ".
                Label descriptionLabel = new Label
                {
                    TextColor = this.DataManager.Options.DarkText,
                    Text = item.Name + (!item.Name.Trim().EndsWith(":") ? ":" : "") + (item.Required ? " *" : "")
                };

                // Each item appends two auto-height rows. The label goes in the second-to-last row
                // and the input in the last, so item k (zero-based) fills rows 2k and 2k+1.
                RowDefinitions.AddRange(new RowDefinitionCollection
                {
                    new RowDefinition {Height = new GridLength(1, GridUnitType.Auto)},
                    new RowDefinition {Height = new GridLength(1, GridUnitType.Auto)}
                });
                Children.Add(descriptionLabel, 0, RowDefinitions.Count - 2);
                Children.Add(item.Input, 0, RowDefinitions.Count - 1);
            }
        }
    }

    /// <summary>
    /// Describes one form field: its caption text, the view that collects input, and whether it is
    /// required. Name starts as an empty string.
    /// </summary>
    public class EntryItem
    {
        private string _name = "";
        private View _input;
        private bool _required;

        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        public View Input
        {
            get { return _input; }
            set { _input = value; }
        }

        public bool Required
        {
            get { return _required; }
            set { _required = value; }
        }
    }
}

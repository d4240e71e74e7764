/*
 * Provides an entry with a clear icon beside it and a suggestion list filtered from an
 * int-to-string dictionary by the typed text. Typing raises TextChanged and then calls Refresh. A
 * repeating one-second timer calls Refresh too, so the list also follows changes to ItemSource.
 * Tapping a row writes its value into the entry and raises ItemSelected with the key and value;
 * two event argument classes carry the typed text and the chosen item.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Maps;
using System.Linq;


namespace Bravatec.Xamarin.Forms.Controls
{
    public class AutoCompletePicker : ContentView
    {

        readonly int RowHeight;
        StackLayout Main;
        Entry SearchBox;
        ListView Suggestions;
        public string EntryPlaceHolder { get; set; } = "Search...";
        public int SuggestionsListHeightRequest { get; set; } = 200;
        public string Text;
        /// <summary>
        /// Keys are passed out with ItemSelected; an entry keyed -1 is handled specially by
        /// FilterItems and ItemTapped.
        /// </summary>
        public Dictionary<int, string> ItemSource { get; set; } = null;


        /// <summary>
        /// Occurs when [text changed].
        /// </summary>
        /// <returns>The changed.</returns>
        public event EventHandler<AutoCompleteTextChangedEventArgs> TextChanged;

        /// <summary>
        /// Occurs when [item selected].
        /// </summary>
        /// <returns>The selected.</returns>
        public event EventHandler<AutoCompleteItemSelectedEventArgs> ItemSelected;

        public AutoCompletePicker()
        {
            Main = new StackLayout()
            {
                BackgroundColor = Color.White
            };
            Content = new Frame { Content = Main, HasShadow = false };

            // The entry fills the star column and the clear icon takes a fixed 20-unit column to
            // its right.
            Grid searchGrid = new Grid()
            {
                ColumnDefinitions = {
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition {Width = new GridLength(20) }
                },
                Padding = new Thickness(10, 0)
            };
            SearchBox = new Entry()
            {
                TextColor = Color.FromHex("606060"),
                Placeholder = EntryPlaceHolder,
                BackgroundColor = Color.White,
                HeightRequest = 45,
                IsSpellCheckEnabled = false
            };
            SearchBox.TextChanged += (sender, e) =>
            {
                Text = SearchBox.Text;
                OnTextChanged();
            };
            var clearSearch = new Image
            {
                Source = ImageSource.FromResource("Bravatec.Xamarin.Forms.Images.whiteOnGreyX.png"),
                WidthRequest = 20
            };
            // Empties the entry and refreshes; this icon stays visible even when the entry is
            // already empty.
            clearSearch.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() =>
                {
                    SearchBox.Text = "";
                    Refresh();
                })
            });

            searchGrid.Children.Add(SearchBox, 0, 0);
            searchGrid.Children.Add(clearSearch, 1, 0);

            // The list starts visible until the first Refresh hides or fills it. The HeightRequest
            // set here is replaced whenever Refresh shows the list.
            Suggestions = new ListView()
            {
                ItemTemplate = new DataTemplate(typeof(ListViewRow)),
                HeightRequest = SuggestionsListHeightRequest,
                BackgroundColor = Color.White,
            };
            // Clearing SelectedItem in ItemTapped raises this event again with a null item, which
            // the null check ignores.
            Suggestions.ItemSelected += (sender, e) =>
            {
                if (e?.SelectedItem != null)
                {
                    ItemTapped((KeyValuePair<int, string>)e.SelectedItem);
                }

            };

            Main.Children.Add(searchGrid);
            Main.Children.Add(Suggestions);
            // Returning true keeps the timer repeating every second, so suggestions appear after
            // ItemSource is set or replaced even without typing.
            Device.StartTimer(TimeSpan.FromSeconds(1), () =>
            {
                Refresh();
                return true;
            });
        }

        /// <summary>
        /// Clear this instance.
        /// </summary>
        public void Clear()
        {
            SearchBox.Text = "";
            Refresh();
        }
        internal void Refresh()
        {
            // Any exception is swallowed by the empty catch, leaving the list as it was.
            try
            {
                // A null Text makes the lifted comparison false and passes here, but FilterItems
                // then returns an empty dictionary, so the list is hidden anyway.
                if (ItemSource == null || ItemSource.Count == 0 || SearchBox.Text?.Length < 2)
                {
                    Suggestions.IsVisible = false;
                    return;
                }

                Dictionary<int, string> filteredResults = FilterItems(ItemSource);
                if (filteredResults.Count == 0)
                {
                    Suggestions.IsVisible = false;
                    return;
                }


                Suggestions.ItemsSource = filteredResults;
                // Height rule: 200 by default. On Android it is 44 per result (5 results give
                // 220). Elsewhere it is 40 per result below five results (2 give 80) and stays 200
                // from five up.
                Suggestions.HeightRequest = 200;

                if (Device.RuntimePlatform == "Android")
                {
                    Suggestions.HeightRequest = filteredResults.Count * 44;
                }
                else
                {
                    if (filteredResults.Count < 5) Suggestions.HeightRequest = filteredResults.Count * 40;
                }
                Suggestions.IsVisible = true;
            }
            catch { }
        }
        /// <summary>
        /// Keeps entries whose value contains the entry text, comparing both lowercased. An entry
        /// keyed -1 is also kept if nothing has been added when enumeration reaches it. Any
        /// exception, such as a null text or value, yields an empty dictionary.
        /// </summary>
        private Dictionary<int, string> FilterItems(Dictionary<int, string> items)
        {
            try
            {
                string filter = SearchBox.Text;
                Dictionary<int, string> results = new Dictionary<int, string>();
                foreach (KeyValuePair<int, string> item in items)
                {
                    if (item.Value.ToLower().Contains(filter.ToLower()) || (results.Count == 0 && item.Key == -1))
                    {
                        results.Add(item.Key, item.Value);
                    }
                }
                return results;
            }
            catch
            {
                return new Dictionary<int, string>();
            }
        }

        /// <summary>
        /// Writing the value fires TextChanged and so Refresh, which filters by the chosen value.
        /// Selecting "Apple" leaves the list shown with Apple among its rows. Rows keyed -1 are
        /// ignored.
        /// </summary>
        private void ItemTapped(KeyValuePair<int, string> tappedObject)
        {
            if (tappedObject.Key != -1)
            {
                SearchBox.Text = tappedObject.Value;

                ItemSelected?.Invoke(this, new AutoCompleteItemSelectedEventArgs(tappedObject.Key, tappedObject.Value));
                // Clearing the selection lets the same row raise ItemSelected again when it is
                // tapped next time.
                Suggestions.SelectedItem = null;
            }
        }
        /// <summary>
        /// Raises TextChanged before Refresh, so a handler that replaces ItemSource has its new
        /// items filtered in the same pass.
        /// </summary>
        void OnTextChanged()
        {
            //refresh
            if (TextChanged != null)
                TextChanged(this, new AutoCompleteTextChangedEventArgs(SearchBox.Text));

            Refresh();
        }

        /// <summary>
        /// Each row is a label bound to the Value of the KeyValuePair the list receives from the
        /// dictionary.
        /// </summary>
        private class ListViewRow : ViewCell
        {
            public ListViewRow()
            {
                Label address = new Label
                {
                    BackgroundColor = Color.White,
                    TextColor = Color.Gray,
                    VerticalTextAlignment = TextAlignment.Center,
                    Margin = new Thickness(20, 0, 0, 0)
                };
                address.SetBinding(Label.TextProperty, "Value");

                View = address;
            }
        }
    }
    /// <summary>
    /// Carries the entry text as it stood when TextChanged was raised.
    /// </summary>
    public class AutoCompleteTextChangedEventArgs : EventArgs
    {

        /// <summary>
        /// Initializes a new instance of the <see cref="AutoCompleteTextChangedEventArgs"/> class.
        /// </summary>
        /// <param name="newTextValue">New text value.</param>
        public AutoCompleteTextChangedEventArgs(string newTextValue)
        {
            NewTextValue = newTextValue;
        }

        /// <summary>
        /// Gets the new text value.
        /// </summary>
        /// <value>The new text value.</value>
        public string NewTextValue { get; private set; }
    }

    /// <summary>
    /// Sent with ItemSelected: Id is the dictionary key and Text its value. The constructor does
    /// not set TextColor.
    /// </summary>
    public class AutoCompleteItemSelectedEventArgs : EventArgs
    {
        public AutoCompleteItemSelectedEventArgs(int id, string text)
        {
            Id = id;
            Text = text;
        }

        /// <summary>
        /// Gets the id of the selected item.
        /// </summary>
        public int Id { get; private set; }
        public string Text { get; private set; }
        public Color TextColor { get; private set; }
    }
}

/*
 * Builds a search entry over a hidden suggestion list that filters an int-to-string dictionary by
 * the typed text and reports the chosen entry. Each text change raises TextChanged and then calls
 * Refresh. A repeating one-second timer also calls Refresh, so the list follows both typing and
 * later changes to ItemSource. Picking a row sets ItemSelectedNoRefresh before its text is written
 * into the entry, so the Refresh caused by that write hides the list instead of reopening it; the
 * flag drops back to false once the entry text is blank. Focus and unfocus of the entry are passed
 * on as separate events.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Maps;
using System.Linq;


namespace Bravatec.Xamarin.Forms.Controls
{
    public class AutoCompletePickerAmended : ContentView
    {
        readonly int RowHeight;
        StackLayout Main;
        Entry SearchBox;
        /// <summary>
        /// Copied from the constructor's SpanWidth; when false, ItemTapped empties the entry after
        /// each selection.
        /// </summary>
        public bool ClearSearch;
        /// <summary>
        /// Set just before a row's text is written into the entry so Refresh keeps the list hidden;
        /// the entry's TextChanged handler resets it whenever the text is blank or whitespace.
        /// </summary>
        public bool ItemSelectedNoRefresh;
        /// <summary>
        /// Becomes an empty string when no placeholder argument is given, so ItemTapped can call
        /// ToLower on it after default construction.
        /// </summary>
        public string s_PlaceholderText;
        ListView Suggestions;

        public string EntryPlaceHolder { get; set; } = "Search...";
        public int SuggestionsListHeightRequest { get; set; } = 200;
        public string Text;
        /// <summary>
        /// Keys are the ids passed out with ItemSelected; an entry keyed -1 is handled specially by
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

        public event EventHandler<AutoCompleteFocusEventArgs> IsEntryFocused;
        public event EventHandler<AutoCompleteFocusEventArgs> IsEntryUnFocused;

        /// <summary>
        /// SpanWidth chooses between a flush, white layout and one with margins on
        /// o_Options.PageBackground, and also decides whether a selection stays in the entry;
        /// DefaultText becomes the entry's starting text.
        /// </summary>
        public AutoCompletePickerAmended(Options o_Options, bool SpanWidth = false, string DefaultText = null, string EntryPlaceHolderText = null)
        {
            ClearSearch = SpanWidth;
            s_PlaceholderText = EntryPlaceHolderText != null ? EntryPlaceHolderText : "";

            Main = new StackLayout()
            {
                BackgroundColor = Color.Transparent,
                Spacing = 0,
                Padding = 0,
                Margin = SpanWidth ? new Thickness(0) : new Thickness(0, 15, 55, 0)
            };

            var frame = new Frame { Content = Main, HasShadow = false, Padding = 0, Margin = 0, BackgroundColor = SpanWidth ? Color.White : o_Options.PageBackground };
            Content = frame;

            // One star column holds both the entry and the clear icon in the same cell; the icon's
            // End alignment and right margin place it over the entry's right edge.
            Grid searchGrid = new Grid()
            {
                ColumnDefinitions = {
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }
                },
                ColumnSpacing = 5,
                RowSpacing = 0,
                Padding = SpanWidth ? new Thickness(0) : new Thickness(10, 0),
                VerticalOptions = LayoutOptions.Center,
            };
            SearchBox = new Entry()
            {
                TextColor = Color.FromHex("606060"),
                Placeholder = EntryPlaceHolderText == null ? EntryPlaceHolder : EntryPlaceHolderText,
                BackgroundColor = Color.White,
                HeightRequest = 40,
                PlaceholderColor = Color.FromRgb(182, 182, 182),
                VerticalOptions = LayoutOptions.Center,
                Keyboard = Keyboard.Create(KeyboardFlags.None),
                Margin = SpanWidth ? 0 : 5,
                Text = DefaultText,
                FontSize = 14,

            };
            var clearSearch = new Image
            {
                IsVisible = false,
                Source = ImageSource.FromResource("Bravatec.Xamarin.Forms.Images.whiteOnGreyX.png"),
                WidthRequest = 20,
                HorizontalOptions = LayoutOptions.End,
                Margin = new Thickness(0, 0, 15, 0)
            };
            clearSearch.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() =>
                {
                    // Emptying the text also fires TextChanged, which hides this icon and resets
                    // ItemSelectedNoRefresh.
                    SearchBox.Text = "";
                    Refresh();
                })
            });
            searchGrid.Children.Add(SearchBox, 0, 0);
            searchGrid.Children.Add(clearSearch, 0, 0);
            SearchBox.TextChanged += (sender, e) =>
            {
                Text = SearchBox.Text;
                clearSearch.IsVisible = !string.IsNullOrWhiteSpace(SearchBox.Text);
                // Keeps the flag only while text remains, so clearing the entry after a selection
                // lets later typing show suggestions again.
                ItemSelectedNoRefresh = ItemSelectedNoRefresh && !string.IsNullOrWhiteSpace(SearchBox.Text);
                OnTextChanged();
            };
            SearchBox.Focused += (sender, e) =>
            {
                OnFocused(true);
            };
            SearchBox.Unfocused += (sender, e) =>
            {
                OnFocused(false);
            };

            // HeightRequest is read from SuggestionsListHeightRequest once here; Refresh replaces
            // it every time it shows the list.
            Suggestions = new ListView()
            {
                ItemTemplate = new DataTemplate(typeof(ListViewRow)),
                BackgroundColor = Color.White,
                HeightRequest = SuggestionsListHeightRequest,
                Margin = new Thickness(15, 0, 30, 0),
                IsVisible = false

            };
            // Clearing SelectedItem in ItemTapped raises this event again with a null item, which
            // the null check ignores.
            Suggestions.ItemSelected += (sender, e) =>
            {
                if (e?.SelectedItem != null)
                {
                    // Must be set before ItemTapped writes the entry text, because that write
                    // reaches Refresh through TextChanged.
                    ItemSelectedNoRefresh = true;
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
                // Text under two characters hides the list. A null Text makes the lifted
                // comparison false and passes here, but FilterItems then returns an empty
                // dictionary, so the list is hidden anyway.
                if (ItemSource == null || ItemSource.Count == 0 || SearchBox.Text?.Length < 2 || ItemSelectedNoRefresh)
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
                // Height rule: 200 by default. On Android it is 44 per result with no cap, so 3
                // results give 132 and 10 give 440. Elsewhere it is 40 per result below five
                // results (3 give 120) and stays 200 from five up.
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
        /// keyed -1 is also kept if nothing has been added when enumeration reaches it: {-1:"none",
        /// 1:"Apple"} enumerated in that order with text "zz" yields only the -1 entry. Any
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
        /// Rows keyed -1 do nothing and the selection stays in place. Otherwise it writes the value
        /// into the entry, raises ItemSelected, clears the selection and hides the list. Then, if
        /// ClearSearch is false or the placeholder starts with "start typing" in any letter case,
        /// it empties the entry, which also resets ItemSelectedNoRefresh.
        /// </summary>
        private void ItemTapped(KeyValuePair<int, string> tappedObject)
        {
            if (tappedObject.Key != -1)
            {
                SearchBox.Text = tappedObject.Value;

                ItemSelected?.Invoke(this, new AutoCompleteItemSelectedEventArgs(tappedObject.Key, tappedObject.Value));
                Suggestions.SelectedItem = null;
                Suggestions.IsVisible = false;
                if (!ClearSearch || s_PlaceholderText.ToLower().StartsWith("start typing"))
                {
                    SearchBox.Text = "";

                }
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
        /// Raises IsEntryFocused or IsEntryUnFocused, each carrying the focus state in b_Focus.
        /// </summary>
        void OnFocused(bool Focused)
        {
            if (Focused)
            {
                if (IsEntryFocused != null)
                    IsEntryFocused(this, new AutoCompleteFocusEventArgs(Focused));
            }
            else if (!Focused)
            {
                if (IsEntryUnFocused != null)
                    IsEntryUnFocused(this, new AutoCompleteFocusEventArgs(Focused));
            }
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
                    TextColor = Color.Black,
                    VerticalTextAlignment = TextAlignment.Center,
                    Margin = new Thickness(20, 0, 0, 0)
                };
                address.SetBinding(Label.TextProperty, "Value");

                View = address;
            }
        }
    }

    /// <summary>
    /// Carries the entry's focus state for the two focus events.
    /// </summary>
    public class AutoCompleteFocusEventArgs : EventArgs
    {
        public AutoCompleteFocusEventArgs(bool Focused)
        {
            b_Focus = Focused;
        }
        public bool b_Focus { get; private set; }
    }
}

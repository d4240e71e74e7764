using System;
using System.Collections.Generic;
using Bravatec.Xamarin.Forms;
using Xamarin.Forms;

/* NOTE:
 * These classes define the concrete instances used by the list views in the shell.
* */

namespace Bravatec.Xamarin.Shell
{
    #region List Items
    /// <summary>
    ///  Concrete class for populating a list view with items
    /// </summary>
    public class ListViewItemUser : MultiUserSummary
    {
        public DataManager dm { get; set; }

        // Properties specific to the list item used by the ListView
        public string TitleText
        {
            // A null name concatenates as empty, so a missing first name leaves a leading space,
            // e.g. " Smith".
            get { return Firstname + " " + Surname; }
        }

        public FormattedString TitleTextFormatted
        {
            get
            {
                // A new FormattedString is built on every read, so changes to the names show up on
                // the next read.
                FormattedString fs = new FormattedString();
                // dm must be assigned before this getter runs, or reading dm.Options throws. The
                // surname span uses the bold family so it stands out from the first name.
                fs.Spans.Add(new Span() { Text = Firstname + " ", FontFamily = dm.Options.TextFamily});
                fs.Spans.Add(new Span() { Text = Surname, FontFamily = dm.Options.TextFamilyBold });
                return fs;
            }
        }

        public string DescriptionText
        {
            get
            {
                // Position "Manager" and SiteName "Leeds" give "Manager at Leeds". Site only gives
                // "Leeds", position only gives "Manager", and neither gives "". Whitespace-only
                // values count as missing.
                string prefix = "";
                // Add 'Position'
                if (!String.IsNullOrWhiteSpace(Position))
                {
                    prefix += Position;
                }
                if (!String.IsNullOrWhiteSpace(SiteName))
                {
                    // prefix is non-blank here only when Position was added, so " at " never
                    // starts the text.
                    if (!String.IsNullOrWhiteSpace(prefix))
                    {
                        prefix += " at ";
                    }
                    prefix += SiteName;
                }
                return prefix;
            }
        }
        // if set then will override the default colour 
        public Color TextColour { get; set; }
        public Color BackgroundColour { get; set; }
    }

    /// <summary>
    ///  Concrete class for populating a list view with items
    /// </summary>
    public class ListViewItemPosition : Position
    {
        // Properties specific to the list item used by the ListView
        public string TitleText
        {
            get { return Description; }
        }

        public FormattedString TitleTextFormatted
        {
            // The string converts implicitly to a FormattedString with a single span, built anew
            // on each read.
            get { return Description; }
        }

        public string DescriptionText
        {
            // Always empty, because position items have no second line of text.
            get { return ""; }
        }

        // if set then will override the default colour 
        public Color TextColour { get; set; }
        public Color BackgroundColour { get; set; }
    }

    /// <summary>
    ///  Concrete class for populating a list view with items
    /// </summary>
    public class ListViewItemSite : Site_View
    {
        // Properties specific to the list item used by the ListView
        public string TitleText
        {
            get { return SiteName; }
        }

        public FormattedString TitleTextFormatted
        {
            get { return SiteName; }
        }

        public string DescriptionText
        {
            get { return ""; }
        }

        // if set then will override the default colour 
        public Color TextColour { get; set; }
        public Color BackgroundColour { get; set; }
    }

    /// <summary>
    ///  Concrete class for populating a list view with items
    /// </summary>
    public class ListViewItemDivision : Division
    {
        // Properties specific to the list item used by the ListView
        public string TitleText
        {
            get { return Description; }
        }

        public FormattedString TitleTextFormatted
        {
            get { return Description; }
        }

        public string DescriptionText
        {
            get { return ""; }
        }

        // if set then will override the default colour 
        public Color TextColour { get; set; }
        public Color BackgroundColour { get; set; }
    }

    /// <summary>
    ///  Concrete class for populating a list view with items
    /// </summary>
    public class ListViewItemRole : Roles
    {
        // Properties specific to the list item used by the ListView
        public string TitleText
        {
            get { return Description; }
        }

        public FormattedString TitleTextFormatted
        {
            get { return Description; }
        }

        public string DescriptionText
        {
            get { return ""; }
        }

        // if set then will override the default colour 
        public Color TextColour { get; set; }
        public Color BackgroundColour { get; set; }
    }

    /// <summary>
    ///  Concrete class for populating a list view with items
    /// </summary>
    public class ListViewItemMyStaff
    {
        public string TitleMyStaff { get; set; }
        // Properties specific to the list item used by the ListView
        public string TitleText
        {
            // A null TitleMyStaff leaves "Send to all of " with nothing after it.
            get { return "Send to all of " + TitleMyStaff; }
        }

        public FormattedString TitleTextFormatted
        {
            get { return "Send to all of " + TitleMyStaff; }
        }
        public string DescriptionText
        {
            get { return ""; }
        }

        // if set then will override the default colour 
        public Color TextColour { get; set; }
        public Color BackgroundColour { get; set; }
    }

    #endregion
}

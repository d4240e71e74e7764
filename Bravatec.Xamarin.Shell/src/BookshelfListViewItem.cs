/*
 * Wraps a bookshelf resource for list-view display, adding icon, colour and icon-visibility
 * settings, and derives title and translated description text from the resource's own values.
 */
namespace Bravatec.Xamarin.Shell
{
    using global::Xamarin.Forms;

    public class BookshelfListViewItem:Bravatec.Xamarin.Forms.Resources
    {
        public DataManager DataManager
        {
            get;
            set;
        }
        public string IconUrl
        {
            get;
            set;
        }
        public string TitleText
        {
            get { return Description; }
        }
        public string DescriptionText
        {
            get
            {
                // Maps ResourceType to a description through Bookshelf, then translates it using
                // DataManager, so DataManager should be assigned before this is read.
                return HelperMethods.GetTranslationText(Bookshelf.GetResourceTypeDescription(ResourceType), DataManager);
            }
        }
        public Color TextColour
        {
            get;
            set;
        }
        public Color BackgroundColour
        {
            get;
            set;
        }
        public Color DividerColour
        {
            get;
            set;
        }
        public bool ShowIcon
        {
            get;
            set;
        }
    }
}

/*
 * Row model for a reactions list. Its properties are set once at creation, and only IconUrl raises
 * PropertyChanged, so a profile picture loaded later replaces the placeholder icon in a bound row.
 */
using System.ComponentModel;
using Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
    public class SocialLearningListInfoViewItem : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        public string Id { get; set; }
        public string TitleText { get; set; }
        public Color TextColour { get; set; }
        public Color BackgroundColour { get; set; }
        public Color DividerColour { get; set; }
        public int ResourceId { get; set; }

        ImageSource _iconUrl;
        public ImageSource IconUrl {
            get { return _iconUrl; }
            set {
                _iconUrl = value;
                if(PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(nameof(IconUrl)));
            }
        }
    }
}

/*
 * A cached image subclass that adds a border colour and width, stored in plain fields that default
 * to white and 3.
 */
using FFImageLoading.Forms;
using FFImageLoading.Work;
using FFImageLoading.Svg.Forms;


using Xamarin.Forms;

namespace Bravatec.Xamarin.Forms
{
    public class ImageCircle : CachedImage
    {

        /// <summary>
        /// A plain field, not a bindable property, so setting it raises no change notification.
        /// </summary>
        Color _borderColor = Color.White;
        public Color BorderColor
        {
            get
            {
                return _borderColor;
            }
            set
            {
                _borderColor = value;
            }
        }

        int _borderWidth = 3;

        public int BorderWidth
        {
            get { return _borderWidth; }
            set { _borderWidth = value; }
        }
    }
}

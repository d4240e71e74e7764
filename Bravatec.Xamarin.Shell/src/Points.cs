/*
 * Holds a user's point total, read from JSON under the key "Points", alongside fixed rank, site,
 * name, reason and image values. Setting the total raises change notifications through the base
 * class.
 */
using Bravatec.Xamarin.Forms;
using Newtonsoft.Json;

namespace Bravatec.Xamarin.Shell
{
    public class Points : NotifyChangedProperty
    {
        private int i_Points;

        public int GlobalRank { 
            get { return 0; }
        }

        /// <summary>
        /// Json.NET maps the JSON field "Points" to this property, so deserializing stores the
        /// total through the setter below.
        /// </summary>
        [JsonProperty("Points")]
        public int UserPoints { 
            get { return this.i_Points; } 
            set 
            {
                i_Points = value;
                OnPropertyChanged();
                // Setting the total also raises a notification for PointReason, so anything bound
                // to that property re-reads it.
                OnPropertyChanged("PointReason");
            }
        }

        public string UserSite { 
            get { return ""; }
        }

        public string PointReason { 
            get 
            {
                return this.s_Gift;
            }
        }

        private string user = "";
        public string UserName { 
            get { return this.user; }
        }

        public string UserProfileImageURL { 
            // Returns a resource-style name built from dotted namespace segments rather than a web
            // address.
            get { return "Bravatec.Xamarin.Shell.Images.PointsSystem.profileimage.png"; }
        }
      
        private string s_Gift = "Gift from your manager";

        private string s_ExternalAward = "Positive Feedback on Trip Adviser";
        private string s_InternalAward = "Employee of the Month";

        public Points()
        {
        }
    }
}

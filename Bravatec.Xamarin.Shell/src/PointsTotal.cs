/*
 * Defines two data shapes for points screens: a plain achievement record, and a points-total row
 * whose properties raise change notifications through NotifyChangedProperty so bound views refresh
 * when values are set.
 */
using Xamarin.Forms;
using Bravatec.Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
    public class AchievementItems
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public int Value { get; set; }
        public string CDN_Icon_Address { get; set; }
        public int Achieved { get; set; }
    }

    public class PointsTotal : Bravatec.Xamarin.Forms.NotifyChangedProperty
    {
        private int _parentId;
        public int Parent_Id { get { return _parentId; } set { _parentId = value; OnPropertyChanged("Parent_Id"); } }
        private int i_TotalPoints;
        public int Total_Points { get { return i_TotalPoints; } set { i_TotalPoints = value; OnPropertyChanged("Total_Points"); } }
        private double i_AvgPoints;
        public double AvgPoints { get { return i_AvgPoints; } set { i_AvgPoints = value; OnPropertyChanged("AvgPoints"); } }
        private string i_RankOrder;
        public string RankOrder { get { return i_RankOrder; } set { i_RankOrder = value; OnPropertyChanged("RankOrder"); } }
        /// <summary>
        /// Generic_Configuration_Table_Id and PointsType are public fields rather than properties,
        /// so changing them raises no notification.
        /// </summary>
        public int? Generic_Configuration_Table_Id;
        private string _siteName;
        public string Site_Name { get { return _siteName; } set { _siteName = value; OnPropertyChanged("Site_Name"); } }
        private string _firstName;
        private string _surname;

        public string PointsType;
        /// <summary>
        /// Changing either name part also raises FullName, because FullName is computed from both
        /// and has no setter of its own.
        /// </summary>
        public string Firstname { get { return _firstName; } set { _firstName = value; OnPropertyChanged("Firstname");  OnPropertyChanged("FullName"); } }
        public string Surname { get { return _surname; } set { _surname = value; OnPropertyChanged("Surname"); OnPropertyChanged("FullName"); } }
        /// <summary>
        /// A null part concatenates as an empty string, e.g. Firstname "A" with a null Surname
        /// gives "A ".
        /// </summary>
        public string FullName { get { return Firstname + " " + Surname; } }
        private ImageSource _profilePic;
        public ImageSource ProfilePic { get { return _profilePic; } set { _profilePic = value; OnPropertyChanged("ProfilePic"); } }
    }
}

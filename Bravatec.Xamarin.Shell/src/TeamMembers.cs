/*
 * Holds the bindable state for one team-member row: identity, display text, photo, rank settings,
 * fonts, switch flags and an optional confirm button. Every setter stores its value and then calls
 * OnPropertyChanged with the property's own name. No setter compares the old and new values, so
 * assigning the same value still notifies. The name strings must match the binding paths that
 * ListViewTeamMembers uses.
 */
using System;
using Bravatec.Xamarin.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Bravatec.Xamarin.Shell
{
    public class TeamMembers : Bravatec.Xamarin.Forms.NotifyChangedProperty
    {
        public Func<bool> SwitchTeamMemberFunc
        {
            get { return _switchTeamMemberFunc; }
            set { _switchTeamMemberFunc = value; OnPropertyChanged("SwitchTeamMemberFunc"); }
        }
        public Action WarnSwitchTeamMembersAction
        {
            // The getter creates a default action on first read and caches it. The default shows a
            // "6 players max." alert on the current MainPage. Setting null brings the default back
            // on the next read.
            get { return _warnSwitchTeamMembersAction ?? (_warnSwitchTeamMembersAction = new Action(async () => { await global::Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Notice", "6 players max. in your team", "OK");})); }
            set { _warnSwitchTeamMembersAction = value; OnPropertyChanged("WarnSwitchTeamMembersAction"); }
        }
        public int MultiUserId
        {
            get { return _multiUserId; }
            set { _multiUserId = value; OnPropertyChanged("MultiUserId"); }
        }
        public string FullName
        {
            get { return _fullName; }
            set { _fullName = value; OnPropertyChanged("FullName"); }
        }
        public string UserPosition
        {
            get { return _userPosition; }
            set { _userPosition = value;  OnPropertyChanged("UserPosition"); }
        }
        public string UserPoints
        {
            get { return _userPoints; }
            set { _userPoints = value; OnPropertyChanged("UserPoints"); }
        }
        public ImageSource ProfilePic
        {
            get { return _profilePic; }
            set { _profilePic = value;  OnPropertyChanged("ProfilePic"); }
        }
        /// <summary>
        /// The row's switch reflects this value, and its Toggled handler writes the user's choice
        /// back here.
        /// </summary>
        public bool TeamMember
        {
            get { return _teamMember; }
            set { _teamMember = value; OnPropertyChanged("TeamMember"); }
        }
        /// <summary>
        /// These two flags control whether the row's switch is visible and whether it can be used.
        /// </summary>
        public bool StaffList
        {
            get { return _staffList; }
            set { _staffList = value; OnPropertyChanged("StaffList"); }
        }
        public bool StaffListEnabled
        {
            get { return _staffListEnabled; }
            set { _staffListEnabled = value; OnPropertyChanged("StaffListEnabled"); }
        }

        public bool ShowRank
        {
            get { return _showRank; }
            set { _showRank = value; OnPropertyChanged("ShowRank"); }
        }

        /// <summary>
        /// Bound to the width of the rank column, so 0 keeps that column collapsed even when
        /// ShowRank is true.
        /// </summary>
        public int RankWidth
        {
            get { return _rankWidth; }
            set { _rankWidth = value; OnPropertyChanged("RankWidth"); }
        }

        public string RankingOrder
        {
            get { return _rankingOrder; }
            set { _rankingOrder = value; OnPropertyChanged("RankingOrder"); }
        }

        /// <summary>
        /// Optional. The row's switch handler enables this button on any toggle and skips it when
        /// it is null.
        /// </summary>
        public Button ConfirmSelection
        {
            get { return _ConfirmSelection; }
            set { _ConfirmSelection = value; OnPropertyChanged("ConfirmSelection"); }
        }

        /// <summary>
        /// Bound to the font size of the name label.
        /// </summary>
        public double NameSize
        {
            get { return _NameSize; }
            set { _NameSize = value; OnPropertyChanged("NameSize"); }
        }

        public string TitleFont
        {
            get { return _TitleFont; }
            set { _TitleFont = value; OnPropertyChanged("TitleFont"); }
        }

        /// <summary>
        /// Bound to the font family of the name label and the points label. No row binding uses
        /// TitleFont.
        /// </summary>
        public string NormalFont
        {
            get { return _NormalFont; }
            set { _NormalFont = value; OnPropertyChanged("NormalFont"); }
        }

        private Func<bool> _switchTeamMemberFunc;
        private Action _warnSwitchTeamMembersAction;
        private int _multiUserId;
        private string _fullName;
        private string _userPosition;
        private string _userPoints;
        private ImageSource _profilePic;
        private bool _teamMember;
        private bool _staffList;
        private bool _staffListEnabled;
        private bool _showRank;
        private int _rankWidth;
        private string _rankingOrder;
        private Button _ConfirmSelection;
        private double _NameSize;
        private string _TitleFont;
        private string _NormalFont;
    }
}

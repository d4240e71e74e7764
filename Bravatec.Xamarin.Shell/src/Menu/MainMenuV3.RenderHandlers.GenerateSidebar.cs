// Left out of the build (see README): the first commit's GenerateSidebar(bool) override of MainMenuV3.RenderHandlers.cs and its tap handlers, from another version
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Bravatec.Xamarin.Forms;
using Bravatec.Xamarin.Forms.Menu;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using FFImageLoading.Forms;

namespace Bravatec.Xamarin.Shell.Menu
{
    public partial class MainMenuV3 : BaseMenuData
    {
        /// <summary>
        /// Builds the sidebar menu tree into MenuSidebarData and lays out header, body and footer
        /// as Content. It then runs activity and notification loads and, in order, the local
        /// handlers h and h_Completed. _addTanspPanel is only passed on to GenerateBody.
        /// </summary>
        public override View GenerateSidebar(bool _addTanspPanel = true)
        {
            tapStack_Copy = new Frame();
            // tap_mainMenu goes into MenuSidebarData as TapImage and later receives that same data
            // as its CommandParameter.
            TapGestureRecognizer tap_mainMenu = new TapGestureRecognizer();
            tap_mainMenu.Tapped += Handle_TapcommandMainMenu;

            // One recognizer serves every social media frame; the handler tells them apart by the
            // tapped frame's ClassId.
            tap_SocialMedia = new TapGestureRecognizer();
            tap_SocialMedia.Tapped += Handle_TapcommandSocialMedia;

            #region Build navigation
            // pm_Formative goes into the main list before its children exist. It is also the
            // ParentMenuItem of several child entries elsewhere in the tree, including summative
            // and course children.
            MenuNavigationItem pm_Formative = new MenuNavigationItem { Name = i_Dictionary["Dict_Menu_FormativeTests"], Icon = "MyFormativesIcon.png", MenuItemNumber = 33, CommandText = "Formatives"};
            MenuNavigationItem pm_Summative = new MenuNavigationItem { Name = i_Dictionary["Dict_Menu_SummativeTests"], Icon = "MySummativeIcon.png", MenuItemNumber = 34, CommandText = "Summatives" };

            // Summative children are set only for a multi user with ShowSummatives; otherwise
            // pm_Summative stays a single entry.
            if (IsMultiUser() && DataManager.MultiUser.ShowSummatives)
            {
                pm_Summative.NavigationItems = new List<MenuNavigationItem>
                {

                    new MenuNavigationItem {
                        Name = i_Dictionary["Dict_Menu_MySummatives"],
                        MenuItemNumber = 40,
                        Icon = "MySummativeIcon.png",
                        CommandText = "Profile",
                    },
                    new MenuNavigationItem {
                        Name = i_Dictionary["Dict_Menu_UpcomingSummatives"],
                        MenuItemNumber = 38,
                        Icon = "UpcomingFormative.png",
                        CommandText = "Dashboard",
                        ParentMenuItem = pm_Formative
                    },
                    new MenuNavigationItem {
                        Name = i_Dictionary["Dict_Menu_AvailableSummatives"],
                        MenuItemNumber = 39,
                        Icon = "AvailableSummativeIcon.png",
                        CommandText = "Summatives",
                    },
                    new MenuNavigationItem {
                        Name = i_Dictionary["Dict_Menu_ViewMyResults"],
                        MenuItemNumber = 11,
                        Icon = "ResultsSummativeIcon.png",
                        CommandText = "Results"
                    }
                };
            }

            // Each tutor item stays null unless the user is multi, ShowOneToOneLessonTutorPage is
            // on and that item's own _Ouc button field is null. Null values still take their place
            // in the main list.
            MenuNavigationItem pm_FindATutor = null;
            if(IsMultiUser() && DataManager.MultiUser.ShowOneToOneLessonTutorPage && DataManager.MultiUser.FindATutorButton_Ouc == null)
            {
                pm_FindATutor = new MenuNavigationItem { Name = i_Dictionary["FindATutorMenuItem"], Icon = "MyFormativesIcon.png", MenuItemNumber = 43, CommandText = "FindATutor" };
            }


            MenuNavigationItem pm_OneOnOneLessons = null;
            if(IsMultiUser() && DataManager.MultiUser.ShowOneToOneLessonTutorPage && DataManager.MultiUser.OneOnOneLessonButton_Ouc == null)
            {
                pm_OneOnOneLessons = new MenuNavigationItem { Name = i_Dictionary["Dict_Menu_OneOnOneLesson"], Icon = "MyFormativesIcon.png", MenuItemNumber = 44, CommandText = "OneOnOneLesson" };
            }

            // Its two children (36 and 37) match those of the My Formatives entry built later
            // under pm_Formative, but the two are separate objects.
            MenuNavigationItem pm_MyFormatives = new MenuNavigationItem
            {
                Name = i_Dictionary["Dict_Menu_MyFormatives"],
                MenuItemNumber = 35,
                Icon = "MyFormativesIcon.png",
                CommandText = "Profile",
                NavigationItems = new List<MenuNavigationItem> {
                    new MenuNavigationItem{
                        Name = i_Dictionary["Dict_Menu_UpcomingFormatives"],
                        MenuItemNumber = 36,
                        Icon = "UpcomingFormative.png",
                        CommandText = "Timetable",
                        ParentMenuItem = pm_Formative
                    },
                    new MenuNavigationItem{
                        Name = i_Dictionary["Dict_Menu_AvailableFormatives"],
                        MenuItemNumber = 37,
                        Icon = "AvailableFormative.png",
                        CommandText = "Calendar"
                    }
                }
            };

            MenuNavigationItem pm_MyCourses;

            // With any restricted course items, My Courses opens a submenu of child courses (26)
            // and enrolments (27). With none it runs the "Courses" command directly.
            if(DataManager.ListOfMyRestrictedCoursesItems.Count > 0)
            {
                pm_MyCourses = new MenuNavigationItem
                {
                    Name = i_Dictionary["Dict_Menu_MyCourses"],
                    MenuItemNumber = 25,
                    Icon = "MyCoursesIcon.png",
                    CommandText = "CoursesChildEnrol",
                    NavigationItems = new List<MenuNavigationItem> {
                        new MenuNavigationItem{
                            Name = i_Dictionary["Dict_Menu_CoursesChild"],
                            MenuItemNumber = 26,
                            Icon = "MyCoursesIcon.png",
                            CommandText = "CoursesChild",
                            ParentMenuItem = pm_Formative
                        },
                        new MenuNavigationItem{
                            Name = i_Dictionary["Dict_Menu_Enrollments"],
                            MenuItemNumber = 27,
                            Icon = "MyCoursesIcon.png",
                            CommandText = "CoursesEnrol"
                        }
                    }
                };
            }
            else
            {
                pm_MyCourses = new MenuNavigationItem
                {
                    Name = i_Dictionary["Dict_Menu_MyCourses"],
                    MenuItemNumber = 25,
                    Icon = "MyCoursesIcon.png",
                    CommandText = "Courses"
                };
            }


            // _certificatesMenuItems always starts with pm_MyCertificates at index 0. The branches
            // below add siblings after it and can rewrite its number, command and children.
            MenuNavigationItem pm_MyCertificates = new MenuNavigationItem { Name = i_Dictionary["Dict_Menu_MyCertificates"], MenuItemNumber = 1, Icon = "CertificatesIcon.png", CommandText = "Certificates" };
            List<MenuNavigationItem> _certificatesMenuItems = new List<MenuNavigationItem>() { pm_MyCertificates };
            // Only multi users with ShowAuthorisations get the certificate submenu; everyone else
            // keeps the bare Certificates entry.
            if (IsMultiUser() && DataManager.MultiUser.ShowAuthorisations)
            {
                pm_MyCertificates.NavigationItems = new List<MenuNavigationItem>() { new MenuNavigationItem() {
                    Name = i_Dictionary["Dict_Menu_ViewMyCertificates"],
                    MenuItemNumber = 1260,
                    Icon = "CertificatesIcon.png",
                    CommandText = "Certificates",
                    ParentMenuItem = pm_MyCertificates
                } };
                // HasDescendants is nullable. When it is null, neither branch runs and only the
                // "View My Certificates" child is set. The false value with ManagerOnlyAuths
                // selects this branch; the true value with ManagerOnlyCerts selects the next.
                if (DataManager.MultiUser.ManagerOnlyAuths && DataManager.MultiUser.HasDescendants != null && !DataManager.MultiUser.HasDescendants.Value)
                {
                    if (DataManager.MultiUser.ShowTrainingPerformance)
                    {
                        // Training performance (1318) comes first among this branch's siblings,
                        // when shown.
                        _certificatesMenuItems.Add(new MenuNavigationItem()
                        {
                            Name = i_Dictionary["Dict_EducationPerformanceCert"],
                            Icon = "CertificatesIcon.png",
                            MenuItemNumber = 1318,
                            CommandText = "TrainingPerformance",
                            ParentMenuItem = pm_MyCertificates
                        });
                    }
                    else
                    {
                        // Without training performance, the top item takes number 1260 and the
                        // "CertificatesNonManager" command, the same number as its own child.
                        pm_MyCertificates.MenuItemNumber = 1260;
                        pm_MyCertificates.CommandText = "CertificatesNonManager";
                    }

                    if (DataManager.MultiUser.ShowAppraisals)
                    {
                        _certificatesMenuItems.Add(new MenuNavigationItem()
                        {
                            Name = i_Dictionary["Dict_AppraisalsReports"],
                            Icon = "CertificatesIcon.png",
                            MenuItemNumber = 1448,
                            CommandText = "Appraisals",
                            ParentMenuItem = pm_MyCertificates
                        });
                    }

                    if (DataManager.MultiUser.ShowSurveys)
                    {
                        _certificatesMenuItems.Add(new MenuNavigationItem()
                        {
                            Name = i_Dictionary["Dict_Menu_Surveys"],
                            Icon = "SurveyIcon.png",
                            MenuItemNumber = 1488,
                            CommandText = "Surveys",
                            ParentMenuItem = pm_MyCertificates
                        });
                    }

                    // This one-on-one lesson entry, like its twin in the next branch, has no
                    // ParentMenuItem.
                    if (DataManager.MultiUser.ShowOneToOneLessons)
                        _certificatesMenuItems.Add(new MenuNavigationItem() { Name = i_Dictionary["Dict_Menu_OneOnOneLesson"], Icon = "CertificatesIcon.png", MenuItemNumber = 1799, CommandText = "OneOnOneLesson" });
                }
                else if (DataManager.MultiUser.ManagerOnlyCerts && DataManager.MultiUser.HasDescendants != null && DataManager.MultiUser.HasDescendants.Value)
                {
                    //Remove the 'View My Certificates' menu item if the user is a manager
                    pm_MyCertificates.MenuItemNumber = 1325;
                    // The top item becomes the authorisations intro (1325). The new children list
                    // replaces the one set just above.
                    pm_MyCertificates.CommandText = "AuthorisationsIntro";
                    pm_MyCertificates.NavigationItems = new List<MenuNavigationItem>() {
                        new MenuNavigationItem { Name = i_Dictionary["Dict_Menu_Dashboard"], Icon = "CertificatesIcon.png", MenuItemNumber = 1329, CommandText = "AuthorisationsDashboard", ParentMenuItem = pm_MyCertificates },
                        new MenuNavigationItem { Name = i_Dictionary["Dict_Menu_Authorisations"], Icon = "CertificatesIcon.png", MenuItemNumber = 1330, CommandText = "Authorisations", ParentMenuItem = pm_MyCertificates }
                    };

                    // Each flag below appends one sibling after pm_MyCertificates, in the order
                    // the checks run.
                    if (DataManager.MultiUser.ShowManagerAuths)
                    {
                        _certificatesMenuItems.Add(new MenuNavigationItem { Name = i_Dictionary["Dict_ManagerAuths"], Icon = "CertificatesIcon.png", MenuItemNumber = 1324, CommandText = "Certificates", ParentMenuItem = pm_MyCertificates });
                    }

                    if (DataManager.MultiUser.ShowTrainingPerformance)
                    {
                        _certificatesMenuItems.Add(new MenuNavigationItem { Name = i_Dictionary["Dict_EducationPerformanceCert"], Icon = "CertificatesIcon.png", MenuItemNumber = 1318, CommandText = "TrainingPerformance", ParentMenuItem = pm_MyCertificates });
                    }

                    // Training need is the one certificate sibling routed to
                    // "RiskReportingRedirect", with its own icon.
                    if (DataManager.MultiUser.ShowTrainingNeed)
                    {
                        _certificatesMenuItems.Add(new MenuNavigationItem { Name = i_Dictionary["Dict_TrainingNeedCert"], Icon = "TrainingNeedIcon.png", MenuItemNumber = 1400, CommandText = "RiskReportingRedirect", ParentMenuItem = pm_MyCertificates });
                    }

                    if (DataManager.MultiUser.ShowIntroCards)
                    {
                        _certificatesMenuItems.Add(new MenuNavigationItem(i_Dictionary["Dict_Menu_Introductions"], "MyIntroductionsIcon.png", 1543, "MyIntroduction", null));
                    }

                    if (DataManager.MultiUser.ShowAppraisals)
                    {
                        _certificatesMenuItems.Add(new MenuNavigationItem()
                        {
                            Name = i_Dictionary["Dict_AppraisalsReports"],
                            Icon = "CertificatesIcon.png",
                            MenuItemNumber = 1448,
                            CommandText = "Appraisals",
                            ParentMenuItem = pm_MyCertificates
                        });
                    }

                    if (DataManager.MultiUser.ShowSurveys)
                    {
                        _certificatesMenuItems.Add(new MenuNavigationItem()
                        {
                            Name = i_Dictionary["Dict_Menu_Surveys"],
                            Icon = "SurveyIcon.png",
                            MenuItemNumber = 1488,
                            CommandText = "Surveys",
                            ParentMenuItem = pm_MyCertificates
                        });
                    }

                    // Built in every run of this branch and appended after the optional one-on-one
                    // entry, so ward reporting always ends the manager list at that point.
                    MenuNavigationItem pm_WardReporting = new MenuNavigationItem()
                    {
                        MenuItemNumber = 1295,
                        Name = i_Dictionary["Dict_Menu_CandWReporting"],
                        Icon = "CertificatesIcon.png",
                        CommandText = "WardReportingPage",
                        ParentMenuItem = pm_MyCertificates
                    };

                    if (DataManager.MultiUser.ShowOneToOneLessons)
                        _certificatesMenuItems.Add(new MenuNavigationItem() { Name = i_Dictionary["Dict_Menu_OneOnOneLesson"], Icon = "CertificatesIcon.png", MenuItemNumber = 1799, CommandText = "OneOnOneLesson" });

                    _certificatesMenuItems.Add(pm_WardReporting);

                }
            }

            #region Health & Safety
            // Starts with the two non-preprinted form entries (-1 and -2). _hsAdded records
            // whether any further form entry follows them.
            List<MenuNavigationItem> _hsMenuItems = new List<MenuNavigationItem>()
            {
                new MenuNavigationItem(i_Dictionary["Dict_Menu_NonPrePrintedHSForms"], "NewFormIcon.png", -1, "HSNonPrePrintFormsPreQuestions", null),
                new MenuNavigationItem(i_Dictionary["Dict_Menu_NonPrePrintedHSFormsViewSubmittedForms"], "ViewMyFormsIcon.png", -2, "HSNonPrePrintedFormsView", null)
            };

            bool _hsAdded = false;
            if (IsMultiUser() && DataManager.MultiUser.ShowHSForms)
            {
                // The HS forms entry reuses number -1, the same as the first non-preprinted entry.
                _hsMenuItems.Add(new MenuNavigationItem(i_Dictionary["Dict_Menu_HSForms"], "HSFormsIcon.png", -1, "HSFormsIntro", null));
                _hsAdded = true;
            }
            // Any one of the three flags adds a single risk-assessment entry. It also uses -1 and
            // the same "HSFormsIntro" command as the HS forms entry.
            if (IsMultiUser() && (DataManager.MultiUser.ShowHSRAs || DataManager.MultiUser.ShowHSAIs || DataManager.MultiUser.ShowHSTAs))
            {
                _hsMenuItems.Add(new MenuNavigationItem(i_Dictionary["Dict_Menu_HSRiskAssessments"], "HSRiskAssessmentsIcon.png", -1, "HSFormsIntro", null));
                _hsAdded = true;
            }
            if (IsMultiUser() && DataManager.MultiUser.ShowIntroCards)
            {
                // Index 1 puts this entry straight after pm_MyCertificates, ahead of siblings
                // added earlier. In the manager branch with ShowIntroCards, the list then holds
                // two introductions entries with different commands.
                _certificatesMenuItems.Insert(1, new MenuNavigationItem(i_Dictionary["Dict_Menu_Introductions"], "MyIntroductionsIcon.png", 1543, "MyIntroductionsPage", null));
            }
            if (_hsAdded == false)
            {
                // Drops the first non-preprinted entry, leaving the view-submitted-forms entry
                // ahead of nothing else under Health & Safety.
                _hsMenuItems.RemoveAt(0);
            }
            #endregion

            // E-learning has one child, number 63, with the "COMINGSOON" command.
            MenuNavigationItem pm_ELearning = new MenuNavigationItem
            {
                Name = i_Dictionary["Dict_Menu_ELearning"],
                MenuItemNumber = 62,
                Icon = "ELearningIcon.png",
                CommandText = "Profile",
                NavigationItems = new List<MenuNavigationItem>
                {
                    new MenuNavigationItem {
                        Name = i_Dictionary["Dict_Menu_COMING_SOON"],
                        MenuItemNumber = 63,
                        Icon = "eLearningContentCOMINGSOON.png",
                        CommandText = "COMINGSOON"
                    },
                }
            };


            // Top-level order: profile, summative, formative, the two tutor items (null when not
            // built), my formatives, courses, certificates (52), Health & Safety (82), e-learning.
            List<MenuNavigationItem> _mainMenuNavigationItems = new List<MenuNavigationItem>() {


                new MenuNavigationItem {
                    Name = i_Dictionary["Dict_Menu_MyProfile"],
                    MenuItemNumber = 8,
                    Icon = "ProfileIcon.png",
                    CommandText = "Profile",
                    NavigationItems = new List<MenuNavigationItem> {
                        new MenuNavigationItem{
                            Name = i_Dictionary["Dict_Menu_MyAccount"],
                            MenuItemNumber = 9,
                            Icon = "MyAccountIcon.png",
                            CommandText = "ProfileDetails"
                        }
                    }
                },

                pm_Summative,pm_Formative, pm_FindATutor, pm_OneOnOneLessons, pm_MyFormatives, pm_MyCourses,

                new MenuNavigationItem {
                    MenuItemNumber = 52,
                    Name = i_Dictionary["Dict_Menu_MyCertificates"],
                    Icon = "CertificatesIcon.png",
                    CommandText = "Certificates",
                    NavigationItems = _certificatesMenuItems
                },

                new MenuNavigationItem { Name = i_Dictionary["Dict_Menu_HealthSafetyForms"], MenuItemNumber = 82, Icon = "HealthAndSafety.png", CommandText = "HSFormsPage", NavigationItems = _hsMenuItems },

                pm_ELearning
            };

            // Assigned after pm_Formative entered the list. The list holds this same object, so
            // these children still appear. This level holds a nested My Formatives and a second
            // Available Formatives entry (37).
            pm_Formative.NavigationItems = new List<MenuNavigationItem>()
            {
                new MenuNavigationItem()
                {
                    Name = i_Dictionary["Dict_Menu_Dashboard"],
                    Icon = "MyFormativesIcon.png",
                    MenuItemNumber = 41,
                    CommandText = "Dashboard"
                },
                new MenuNavigationItem {
                    Name = i_Dictionary["Dict_Menu_MyFormatives"],
                    MenuItemNumber = 35,
                    Icon = "MyFormativesIcon.png",
                    CommandText = "Profile",
                    NavigationItems = new List<MenuNavigationItem> {
                        new MenuNavigationItem{
                            Name = i_Dictionary["Dict_Menu_UpcomingFormatives"],
                            MenuItemNumber = 36,
                            Icon = "UpcomingFormative.png",
                            CommandText = "Timetable",
                            ParentMenuItem = pm_Formative
                        },
                        new MenuNavigationItem{
                            Name = i_Dictionary["Dict_Menu_AvailableFormatives"],
                            MenuItemNumber = 37,
                            Icon = "AvailableFormative.png",
                            CommandText = "Calendar"
                        }
                    }
                },
                new MenuNavigationItem
                {
                    Name = i_Dictionary["Dict_Menu_AvailableFormatives"],
                    MenuItemNumber = 37,
                    Icon = "AvailableFormative.png",
                    CommandText = "Calendar"
                }
            };

            MenuSidebarData = new MenuSidebarData
            {
                TopMenuItem = new MenuSidebarItem
                {
                    Name = i_Dictionary["Dict_Menu_MainMenu"],
                    CommandText = "MainMenu",
                    Icon = Application.Current.MainPage.BindingContext == null ? "menuHomeIcon.png" :
                        (((VMMenu)Application.Current.MainPage.BindingContext).DataManager.Options.ApplicationId == 1 ? "menu-logo.png" : "menuHomeIcon.png"),
                    FontSize = Application.Current.MainPage.BindingContext == null ? 14 :
                        ((VMMenu)Application.Current.MainPage.BindingContext).DataManager.Options.NavHeaderBarFontSize
                },
                Items = _mainMenuNavigationItems,
                TapImage = tap_mainMenu,
            };
            // Set only now because MenuSidebarData itself holds tap_mainMenu, so the tap carries
            // the whole sidebar data.
            tap_mainMenu.CommandParameter = MenuSidebarData;
            #endregion

            //Create header/footer
            header = GenerateHeader();
            // header and footer are kept in fields and placed into Content further down.
            footer = GenerateFooter(DataManager);

            // The bar colour is set here only when MainPage is a NavigationPage; h_Completed sets
            // it again if it differs.
            if(Application.Current.MainPage is NavigationPage navPage)
                navPage.BarBackgroundColor = DataManager.Options.NavBarBackground;

            // h and h_Completed are local delegates, not event subscriptions. Both are invoked
            // directly near the end, after Content is built, h first.
            MenuEventHandler h = new MenuEventHandler((sender, e) =>
            {
                DisplayNameInFooter(footerGrid, nameLabel);

                // SidebarData is rebuilt from the _menuNavigationItems field, not from
                // _mainMenuNavigationItems assembled above.
                SidebarData = new MenuSidebarData { Items = _menuNavigationItems };

                DateTime from = DateTime.Now;
                DateTime to = from - TimeSpan.FromDays(365);
                // The request covers the 365 days up to now: "From" gets the date a year back and
                // "To" the current time. GetNewsCompleted receives the result.
                DataManager.DataAccess.GetData("GetAzureNewsDateRange", new List<Param> { new Param("Session", DataManager.SessionId), new Param("To", from), new Param("From", to) }, GetNewsCompleted);

                // Surveys and terms need a multi user; for a single user h ends after the news
                // request.
                if (DataManager.MultiUser != null)
                {
                    DataManager.DataAccess.CallProcedure(DataManager.SessionId, "Get_Generic_SurveyStatus",
                        new List<Param> {
                            new Param("SurveyId", null),
                            new Param("MultiUserId", DataManager.MultiUser.MultiUserId),
                            new Param("DisplayType", (int)SurveyList.ListType.StudentSurveyList),
                            new Param("LatestAssign", 1)
                        }, res =>
                        {
                            List<SurveyList> itemList = DataManager.DataAccess.GetList<SurveyList>(res);
                            if (itemList != null)
                            {
                                // Keeps surveys not "Submitted" or "Complete" whose window
                                // contains now (start before, end after). The last one in returned
                                // order is pushed as a SplashSurvey on the main thread. A null
                                // list or no match pushes nothing.
                                SurveyList latestSurvey = itemList.Where(l => !new[] { "Submitted", "Complete" }.Contains(l.Status) && l.LiveStartDate < DateTime.Now && l.LiveEndDate > DateTime.Now).LastOrDefault();
                                if (latestSurvey != null)
                                {
                                    Device.BeginInvokeOnMainThread(() => {
                                        (Application.Current.MainPage as NavigationPage).Navigation.PushAsync(new SplashSurvey(DataManager, latestSurvey));
                                    });
                                }
                            }
                        });

                    var terms = new TermsManager(DataManager);
                    // Both terms handlers are attached before GetTerms is started by the timer
                    // below.
                    terms.TermsCompleted += (s, ea) =>
                    {
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            // An error shows an alert and logs out. A not-agreed result opens
                            // Welcome modally with the event args and this menu. An agreed result
                            // does nothing here.
                            if (ea.Error)
                            {
                                await Application.Current.MainPage.DisplayAlert("Login Failed", "Please accept our terms and conditions to continue!", "OK");
                                DataManager.Logout(this);
                            }
                            else if (ea.Agreed == false)
                            {
                                await Application.Current.MainPage.Navigation.PushModalAsync(new Welcome(ea.DataManager, ea, this));
                            }
                        });
                    };
                    terms.TermsAgreedCompleted += (s, ea) =>
                    {
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            // Not agreeing at this stage gives the same alert and logout as an
                            // error above.
                            if (ea.Agreed == false)
                            {
                                await Application.Current.MainPage.DisplayAlert("Login Failed", "Please accept our terms and conditions to continue!", "OK");
                                DataManager.Logout(this);
                            }
                        });
                    };
                    // Returning false stops the timer after one tick, so GetTerms runs once, 500
                    // ms after h runs.
                    Device.StartTimer(TimeSpan.FromMilliseconds(500), () => { terms.GetTerms(); return false; });
                }
            });
            MenuEventHandler h_Completed = new MenuEventHandler((sender, e) =>
            {
                if (DataManager != null && (Application.Current.MainPage as NavigationPage).BarBackgroundColor != DataManager.Options.NavBarBackground)
                {
                    (Application.Current.MainPage as NavigationPage).BarBackgroundColor = DataManager.Options.NavBarBackground;
                }

                // For ApplicationId 11, four entries (keys 406, 407, 408 and 1532) are added once
                // to the user's GenericConfigMultiLevel. FenberenSocialsAdded stops later runs
                // from adding them again. The hide checks below then find keys 406 to 408.
                if (options.ApplicationId == 11 && !FenberenSocialsAdded && DataManager.MultiUser != null)
                {
                    DataManager.MultiUser.GenericConfigMultiLevel.Add(new Generic_Configuration() { Generic_Configuration_Key_Id = 406, Parent_Id = DataManager.MultiUser.MultiId, Generic_Configuration_Table_Id = 1, Value = "https://www.facebook.com/ExampleOrg" });
                    DataManager.MultiUser.GenericConfigMultiLevel.Add(new Generic_Configuration() { Generic_Configuration_Key_Id = 407, Parent_Id = DataManager.MultiUser.MultiId, Generic_Configuration_Table_Id = 1, Value = "https://twitter.com/exampleorg" });
                    DataManager.MultiUser.GenericConfigMultiLevel.Add(new Generic_Configuration() { Generic_Configuration_Key_Id = 408, Parent_Id = DataManager.MultiUser.MultiId, Generic_Configuration_Table_Id = 1, Value = "https://www.linkedin.com/company/exampleorg" });
                    DataManager.MultiUser.GenericConfigMultiLevel.Add(new Generic_Configuration() { Generic_Configuration_Key_Id = 1532, Parent_Id = DataManager.MultiUser.MultiId, Generic_Configuration_Table_Id = 1, Value = "1" });
                    FenberenSocialsAdded = true;
                }


                #region Social Media

                // Each built-in frame is found by ClassId and hidden when there is no multi user
                // or its key (406, 407, 408, 1432) is absent. A frame that is not found is
                // skipped.
                if (DataManager.MultiUser == null || !DataManager.MultiUser.GenericConfigMultiLevel.Any(a => a.Generic_Configuration_Key_Id == 406))
                {
                    Frame frame = sl_SocialMedia.Children.FirstOrDefault(f => f is Frame && f.ClassId == "Facebook") as Frame;
                    if (frame != null) frame.IsVisible = false;
                }
                if (DataManager.MultiUser == null || !DataManager.MultiUser.GenericConfigMultiLevel.Any(a => a.Generic_Configuration_Key_Id == 407))
                {
                    Frame frame = sl_SocialMedia.Children.FirstOrDefault(f => f is Frame && f.ClassId == "Twitter") as Frame;
                    if (frame != null) frame.IsVisible = false;
                }

                if (DataManager.MultiUser == null || !DataManager.MultiUser.GenericConfigMultiLevel.Any(a => a.Generic_Configuration_Key_Id == 408))
                {
                    Frame frame = sl_SocialMedia.Children.FirstOrDefault(f => f is Frame && f.ClassId == "LinkedIn") as Frame;
                    if (frame != null) frame.IsVisible = false;
                }

                if (DataManager.MultiUser == null || !DataManager.MultiUser.GenericConfigMultiLevel.Any(a => a.Generic_Configuration_Key_Id == 1432))
                {
                    Frame frame = sl_SocialMedia.Children.FirstOrDefault(f => f is Frame && f.ClassId == "Instagram") as Frame;
                    if (frame != null) frame.IsVisible = false;
                }

                // The whole social media grid is hidden only when none of the four keys exists and
                // Options lists no extra items.
                if (DataManager.MultiUser == null || !DataManager.MultiUser.GenericConfigMultiLevel.Any(a => new[] { 406, 407, 408, 1432 }.Contains(a.Generic_Configuration_Key_Id)))
                {
                    if (DataManager.Options.kvp_ExtraSocialMediaItems.Count == 0)
                        g_SocialMedia.IsVisible = false;
                }

                foreach (KeyValuePair<ImageSource, string> kvp in options.kvp_ExtraSocialMediaItems)
                {
                    // An extra item is added only if no frame already uses its string as
                    // AutomationId, and only for a multi user.
                    if (!sl_SocialMedia.Children.Any(a => a is Frame && a.AutomationId == kvp.Value))
                    {
                        if (DataManager.MultiUser != null)
                        {
                            //loop over the value and search for the setting
                            Generic_Configuration gc = DataManager.MultiUser.GenericConfigMultiLevel.LastOrDefault(a => a.Generic_Configuration_Key_Id == 1546 && a.Value.StartsWith(kvp.Value));

                            if (gc != null)//we know the setting key exists
                            {
                                //settings values split using '|' char
                                string[] settingValues = gc.Value.ToString().Split('|');

                                // Exactly two '|' parts are needed. For example "Name|Target"
                                // gives AutomationId "Name" and ClassId "Target"; a value with one
                                // part or three adds no frame.
                                if (settingValues.Length == 2)
                                {
                                    //We know ClassId has been specified for this key, do not want to allow this to be put in a command parameter as it is a referenface to a page name
                                    Frame frame = new Frame
                                    {
                                        AutomationId = settingValues[0],
                                        ClassId = settingValues[1],
                                        BackgroundColor = Color.White,
                                        Margin = new Thickness(10, 0),
                                        Padding = 0,
                                        HasShadow = false,
                                        HeightRequest = 80,
                                        WidthRequest = 80,
                                        Content = new CachedImage
                                        {
                                            Source = kvp.Key,
                                            DownsampleToViewSize = true,
                                            WidthRequest = 80,
                                            HeightRequest = 80,
                                            Aspect = Aspect.AspectFill,
                                            Margin = 0
                                        }
                                    };
                                    // Insert at 0 puts each new frame before the built-in ones and
                                    // before frames added earlier in this loop.
                                    sl_SocialMedia.Children.Insert(0, frame);
                                    frame.GestureRecognizers.Add(tap_SocialMedia);
                                }
                            }
                        }
                    }
                }

                // Add the social media label as the last element in g_SocialMedia
                g_SocialMedia.Children.Add(new Label
                {
                    Text = Options.SocialMediaHeaderText,
                    HorizontalTextAlignment = TextAlignment.Start,
                    TextColor = options.LandingPageLoginTextColor,
                    FontFamily = options.TextFamilyBold,
                    FontSize = 18,
                    Margin = new Thickness(10)
                });
                #endregion

                // Runs GetActivity again with the menu from the event args; GenerateSidebar
                // already called it once before invoking the handlers.
                GetActivity(i_Page, e.Menu);

                // LoadFrames runs last, after the social media strip has been settled.
                LoadFrames();
            });





            Content = new StackLayout
            {
                BackgroundColor = options.MenuBackgroundColor,
                VerticalOptions = LayoutOptions.Fill,
                Margin = 0,
                Children =
                {
                    header,
                    GenerateBody(_addTanspPanel),
                    footer
                }
            };
            ScriptHelper.RemoveAdMobScript();
            DataManager.RemoveAdMobStatus();

            // Activity and notifications load first, then h and h_Completed. Content is returned
            // only after all of them have run.
            GetActivity(i_Page, new MenuEventArgs(i_Page));
            GetNotifications();

            if (h != null)
                h(this, new MenuEventArgs(i_Page));

            if (h_Completed != null)
                h_Completed(this, new MenuEventArgs(i_Page));

            return Content;
        }

        private void Handle_TapcommandMainMenu(object sender, EventArgs e)
        {
            // The sender must be a Frame. Taps on a frame whose grandparent is a ContentView are
            // ignored; any other tap goes back to the top of i_Page.
            if (((Frame)sender).Parent.Parent is ContentView) return;
            GoBackTop(i_Page);
        }

        private void Handle_TapcommandSocialMedia(object sender, EventArgs e)
        {
            // Both links start empty. Only the four built-in ClassIds fill them, the web link
            // coming from the first configuration entry with the matching key.
            string appUrl = "";
            string webUrl = "";

            if (((Frame)sender).ClassId == "Facebook")
            {
                appUrl = "fb://groups/000000000000000";
                webUrl = DataManager.MultiUser.GenericConfigMultiLevel.FirstOrDefault(a => a.Generic_Configuration_Key_Id == 406).Value;
            }
            if (((Frame)sender).ClassId == "Twitter")
            {
                appUrl = "twitter://exampletrainer";
                webUrl = DataManager.MultiUser.GenericConfigMultiLevel.FirstOrDefault(a => a.Generic_Configuration_Key_Id == 407).Value;
            }
            if (((Frame)sender).ClassId == "LinkedIn")
            {
                appUrl = "exampletrainer/in/exampletrainer/";
                webUrl = DataManager.MultiUser.GenericConfigMultiLevel.FirstOrDefault(a => a.Generic_Configuration_Key_Id == 408).Value;
            }
            if (((Frame)sender).ClassId == "Instagram")
            {
                appUrl = "http://instagram.com/exampletrainer/";
                webUrl = DataManager.MultiUser.GenericConfigMultiLevel.FirstOrDefault(a => a.Generic_Configuration_Key_Id == 1432).Value;
            }

            // Frames with any other ClassId, such as extra items whose ClassId came from key 1546,
            // stop here without opening anything.
            if (string.IsNullOrEmpty(appUrl) || string.IsNullOrEmpty(webUrl))
            {
                return;
            }
            // The app link is tried first; the web link opens only when OpenUri reports failure.
            if (!OpenUri(appUrl))
            {
                OpenUri(webUrl);
            }
        }
    }
}

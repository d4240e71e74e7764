/*
 * Builds a page that shows one user's statistics for one course, with a STATS view and an ANSWERS
 * view that two tappable labels switch between. The constructor builds the fixed frame first. When
 * a multi-user is signed in and the course has a positive product id, it requests a stats summary
 * and draws the summary grid from that callback; otherwise it draws at once with no summary. The
 * ANSWERS view loads answers on its first tap, keeps them in l_CourseAnswers and renders them
 * through DrawAnswers. A reset button appears only for resit admins looking at another user's
 * failed course that has not been reset, and CourseResetCompleted marks the shared CourseStat as
 * reset.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using System.Net.Http;
using HtmlAgilityPack;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Newtonsoft.Json;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Plugin.FilePicker;
using Plugin.FilePicker.Abstractions;
using PCLStorage;
using Plugin.DownloadManager;
using Plugin.DownloadManager.Abstractions;
using FFImageLoading.Forms;
using ImageCircle.Forms.Plugin.Abstractions;
using System.Net.Http.Headers;
using Bravatec.Xamarin.Forms;

using System.Xml.Serialization;
using SkiaSharp.Views.Forms;
using SkiaSharp;
using static SkiaSharp.SKPath;
using SKPoint = SkiaSharp.SKPoint;
using Bravatec.Xamarin.Forms.Menu;
using Bravatec.Core;

namespace Bravatec.Xamarin.Shell
{
	/// <summary>
	/// Page for a single CourseStat. Every redraw after a server call is sent to the main thread
	/// with Device.BeginInvokeOnMainThread, because the layout is changed from inside data-access
	/// callbacks.
	/// </summary>
	public class StatsIndividualDetail : MenuContainerPage
	{
		#region Globals

		/// <summary>
		/// Source of display options, the session id, data access and the current multi-user. All
		/// server calls and styling on this page go through it.
		/// </summary>
		DataManager DataManager = null;
		/// <summary>
		/// Created only when the reset button is shown, so it stays null otherwise. Only the reset
		/// click handler and CourseResetCompleted touch it, and both exist only on that path.
		/// </summary>
		ActivityIndicator ai_Loading = null;
		/// <summary>
		/// The same CourseStat object the caller passed in. CourseResetCompleted writes CourseReset
		/// on it, so anyone else holding that object sees the reset.
		/// </summary>
		CourseStat cs_CourseStat = null;

		/// <summary>
		/// Holds the summary grid in row 0 and the separator and current details in row 1. When the
		/// reset button is shown, it also has a third row for that button.
		/// </summary>
		Grid g_Stats;
		/// <summary>
		/// sv_Stats and sv_Answers take turns as the last child of g_Main. The tab handlers swap
		/// them in row 1.
		/// </summary>
		ScrollView sv_Stats = new ScrollView();
		ScrollView sv_Answers = new ScrollView();
		StackLayout sl_FilterList;

		/// <summary>
		/// Replaced in the constructor. It shows a spinner until DrawAnswers clears it.
		/// </summary>
		StackLayout sl_Answers = new StackLayout();

		/// <summary>
		/// An empty list means the answers have not been loaded. After the first load, DrawAnswers
		/// overwrites it with the de-duplicated list, so later taps reuse it.
		/// </summary>
		List<MultiUsersAnswersQuery> l_CourseAnswers = new List<MultiUsersAnswersQuery>();
		/// <summary>
		/// Stays null when no summary was requested or the query returned no rows. Each formatting
		/// block in DrawDesignLayout and the bar animation check it before use.
		/// </summary>
		HTMLConsoleStatsSummary courseSummary = null;
		#endregion

		#region Constructors

		public StatsIndividualDetail(DataManager dataManager, CourseStat StatInfo, string CurrentName) : base(false)
		{
			DataManager = dataManager;
			cs_CourseStat = StatInfo;

			this.BackgroundColor = DataManager.Options.PageBackground;
			Title = StatInfo.Product;
			NavigationPage.SetHasNavigationBar(this, dataManager.Options.ShowNavBarMenu);
			NavigationPage.SetHasBackButton(this, dataManager.Options.ShowNavbarButtons);

			// The button shows only when every nested check passes: a signed-in multi-user with
			// ResitAdmin equal to 1, a "Fail" in either status, a record belonging to another
			// user, and CourseReset still 0.
			bool ShowResetButton = false;
			if (DataManager.MultiUser != null)
			{
				if (DataManager.MultiUser.ResitAdmin.HasValue && DataManager.MultiUser.ResitAdmin.Value == 1)
				{
					if (StatInfo.CourseStatus == "Fail" || StatInfo.CurrentStatus == "Fail")
					{
						if (StatInfo.MultiUserId != DataManager.MultiUser.MultiUserId)
						{
							if (cs_CourseStat.CourseReset == 0)
							{
								ShowResetButton = true;
							}
						}
					}
				}
			}

			// Row 0 is a fixed 50-unit tab bar. Row 1 takes the remaining height for whichever
			// scroll view is active.
			Grid g_Main = new Grid
			{
				BackgroundColor = Color.White,
			};
			g_Main.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50, GridUnitType.Absolute) });
			g_Main.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

			sl_FilterList = new StackLayout()
			{
				Margin = new Thickness(10, 5, 10, 5),
				Orientation = StackOrientation.Horizontal,
				Spacing = 15,
			};
			// Added without a position, so it goes to row 0, column 0.
			g_Main.Children.Add(sl_FilterList);

			var fl_FilterStats = new FontLabel
			{
				Text = "STATS",
				TextColor = DataManager.Options.Primary,
				FontFamily = DataManager.Options.TextFamilyLight,
				FontSize = 15,
				HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.Center
			};

			sl_FilterList.Children.Add(fl_FilterStats);

			var fl_FilterAnswers = new FontLabel
			{
				Text = "ANSWERS",
				TextColor = DataManager.Options.Secondary,
				FontFamily = DataManager.Options.TextFamilyLight,
				FontSize = 15,
				HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.Center
			};
			sl_FilterList.Children.Add(fl_FilterAnswers);

			// Both tap handlers assume the active scroll view is the last child of g_Main. The
			// children are added in order: filter list, separator, then sv_Stats. Adding any child
			// to g_Main after that would make RemoveAt drop the wrong view.
			fl_FilterStats.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() =>
			{
				fl_FilterAnswers.TextColor = DataManager.Options.Secondary;
				fl_FilterStats.TextColor = DataManager.Options.Primary;
				// Removes whichever content view is showing, even if it is already sv_Stats, then
				// puts sv_Stats back in row 1.
				g_Main.Children.RemoveAt(g_Main.Children.Count - 1);
				g_Main.Children.Add(sv_Stats, 0, 1);
			}) });

			fl_FilterAnswers.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => 
			{
				g_Main.Children.RemoveAt(g_Main.Children.Count - 1);
				g_Main.Children.Add(sv_Answers, 0, 1);
				fl_FilterAnswers.TextColor = DataManager.Options.Primary;
				fl_FilterStats.TextColor = DataManager.Options.Secondary;

				// Loads answers only on the first visit. Later taps fall through and redraw from
				// the cached list.
				if (l_CourseAnswers.Count == 0)
				{
					// When courseSummary is null, the lifted comparison is false. No request is
					// made, and DrawAnswers below shows "No Answers" for the empty list.
					if (courseSummary?.ProductId > 0)
					{
						// The query is keyed on cs_CourseStat's ids, not on the summary's
						// ProductId. The summary only gates whether the call is made.
						DataManager.DataAccess.CallMIRIVO(DataManager.SessionId, "multiusersanswersquery", new List<Param>()
							{
								new Param("MultiUserId", cs_CourseStat.MultiUserId),
								new Param("ProductId", cs_CourseStat.ProductId),
							}, (result) =>
							{
								try
								{
									// If reading the result throws, the empty catch leaves
									// l_CourseAnswers unchanged, and the spinner in sl_Answers
									// stays.
									l_CourseAnswers = DataManager.DataAccess.GetList<MultiUsersAnswersQuery>(result, true);
									Device.BeginInvokeOnMainThread(() =>
									{
										DrawAnswers();
									});
								}
								catch { }
							});
						// Skips the immediate redraw below so the spinner stays visible until the
						// callback draws the answers.
						return;
					}
				}

				// Runs when answers are cached or no summary exists. DrawAnswers de-duplicates
				// again, which makes no difference to an already de-duplicated list.
				Device.BeginInvokeOnMainThread(() =>
				{
					DrawAnswers();
				});
			}) });

			// Also lands in row 0. End alignment draws it as a line under the tab labels.
			g_Main.Children.Add(new BoxView
			{
				BackgroundColor = Color.LightGray,
				HeightRequest = 1,
				VerticalOptions = LayoutOptions.End,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Margin = 0,
			});

			g_Stats = new Grid
			{
				Padding = new Thickness(10, 5),
				RowSpacing = 10,
			};

			// Row 0 takes the summary grid and row 1 the current details. Both are auto-sized to
			// their content.
			g_Stats.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
			g_Stats.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });

			if(ShowResetButton)
			{
				g_Stats.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
			}

			if (ShowResetButton)
			{
				BackgroundButton btn_ResetCourse = new BackgroundButton
				{
					IsEnabled = true,
					FontFamily = DataManager.Options.TextFamily,
					FontSize = DataManager.Options.LargeTextSize,
					Text = "Reset Course",
					BackgroundColor = DataManager.Options.ButtonBackground,
					TextColor = DataManager.Options.ButtonText,
					FontAttributes = FontAttributes.Bold,
					CornerRadius = DataManager.Options.MainButtonBorders,
				};

				btn_ResetCourse.Clicked += (sender, e) => 
				{
					// Logs the click through DataManager before the reset request is sent.
					DataManager.RecordActivity(34, "Reset - Reset Course Button");

					// The button stays disabled after the reset completes, so the reset can be
					// started only once per page instance.
					btn_ResetCourse.IsEnabled = false;
					// ai_Loading is assigned further down in the constructor, before any click can
					// happen, so it is set by the time this handler runs.
					ai_Loading.IsRunning = true;
					ai_Loading.IsVisible = true;

					// Products that the user has used with a SCORM launch URL go through the SCORM
					// reset, which also records the acting admin as CreateId. Everything else goes
					// through one of the two failed-course resets.
					if (DataManager.l_ProductsUsed.FirstOrDefault(f => f.ProductId == StatInfo.ProductId && f.ScormLaunchUrl != null) != null)
					{
						DataManager.DataAccess.CallProcedure(DataManager.SessionId, "ScormCourseReset", new List<Param>()
							{
								new Param("MultiUserId", StatInfo.MultiUserId),
								new Param("ProductId", StatInfo.ProductId),
								new Param("CreateId", DataManager.MultiUser.MultiUserId),
							}, CourseResetCompleted);
					}
					else
					{
						if(StatInfo.CustomCourse)
						{
							// For custom courses, the stat's ProductId is sent as CustomCourseId.
							DataManager.DataAccess.CallProcedure(DataManager.SessionId, "Reset_Failed_Custom_Course", new List<Param>()
							{
								new Param("MultiUserId", StatInfo.MultiUserId),
								new Param("CustomCourseId", StatInfo.ProductId),
								new Param("Fail_Threshold", 10)
							}, CourseResetCompleted);
						}
						else
						{
							DataManager.DataAccess.CallProcedure(DataManager.SessionId, "Reset_Failed_Course", new List<Param>()
							{
								new Param("MultiUserId", StatInfo.MultiUserId),
								new Param("ProductId", StatInfo.ProductId),
								new Param("Fail_Threshold", 10)
							}, CourseResetCompleted);
						}
					}
				};

				// Column 0, row 2: the extra row added above.
				g_Stats.Children.Add(btn_ResetCourse, 0, 2);

				ai_Loading = new ActivityIndicator
				{
					Color = DataManager.Options.ActivityIndicatorColor,
					IsVisible = false,
					IsRunning = false,
					WidthRequest = 30,
					HeightRequest = 30,
					HorizontalOptions = LayoutOptions.Center,
					VerticalOptions = LayoutOptions.Center
				};

				// Added without a position, so the indicator sits in row 0, column 0, over the
				// summary area.
				g_Stats.Children.Add(ai_Loading);
			}

			sv_Stats.Content = g_Stats;
			g_Main.Children.Add(sv_Stats, 0, 1);

			//Answers
			sl_Answers = new StackLayout
			{
				Padding = new Thickness(5),
				Spacing = 10,
			};

			// Placeholder shown while answers load. DrawAnswers clears it.
			sl_Answers.Children.Add(new ActivityIndicator
			{
				Color = DataManager.Options.ActivityIndicatorColor,
				HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.Center,
				IsRunning = true,
				Margin = new Thickness(0, 30)
			});

			sv_Answers.Content = sl_Answers;

			Content = g_Main;

			//get exam stats
			if (DataManager.MultiUser != null)
			{
				if(StatInfo.ProductId > 0)
				{
					// Requests the summary that drives the comparison grid. DrawDesignLayout runs
					// from the callback, so the grid appears only after the request returns.
					DataManager.DataAccess.CallMIRIVO(DataManager.SessionId, "htmlconsolestatssummaryquery", new List<Param>() 
					{
						new Param("MultiUserId", StatInfo.MultiUserId),
						new Param("ProductId", StatInfo.ProductId),

					}, (result) =>
					{
						try
						{
							List<HTMLConsoleStatsSummary> l_Result = DataManager.DataAccess.GetList<HTMLConsoleStatsSummary>(result, true);

							// Only the first row is used. An empty or null result leaves
							// courseSummary null, and the grid is drawn with blank times and no
							// bar animation.
							if (l_Result != null && l_Result.Count > 0)
							{
								courseSummary = l_Result[0];
							}

							DrawDesignLayout();
						}
						catch { }
					});

					// Returns so the layout is drawn once, from the callback, rather than also
					// from the fallback call below.
					return;
				}

			}

			// Reached when no multi-user is signed in or the product id is not positive. The grid
			// is drawn without a summary.
			DrawDesignLayout();

		}

		#endregion

		void DrawDesignLayout()
		{
			// Wrapped for the main thread because the constructor's server callback calls this
			// method.
			Device.BeginInvokeOnMainThread(() =>
			{
				// screenWidth becomes the space one bar can fill: half of what is left after 240
				// units are reserved. For a page 400 wide, that is (400 - 240) / 2 = 80.
				double screenWidth = Application.Current.MainPage.Width;
				screenWidth -= 240;
				screenWidth /= 2;

				Grid g_CourseSummary = new Grid
				{
					Padding = new Thickness(10, 5),
					RowSpacing = 10,
					IsClippedToBounds = true,
				};

				// Five columns: course time value, course bar, 70-unit row label, exam bar, exam
				// time value.
				g_CourseSummary.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(70, GridUnitType.Auto) });
				g_CourseSummary.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
				g_CourseSummary.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(70, GridUnitType.Absolute) });
				g_CourseSummary.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
				g_CourseSummary.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(70, GridUnitType.Auto) });

				// Four fixed 50-unit rows: headers, then User, Company Average and World Average.
				g_CourseSummary.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50, GridUnitType.Absolute) });
				g_CourseSummary.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50, GridUnitType.Absolute) });
				g_CourseSummary.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50, GridUnitType.Absolute) });
				g_CourseSummary.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50, GridUnitType.Absolute) });

				// The largest of the six times. The longest bar is scaled to the full screenWidth,
				// and the others are scaled in proportion to it.
				double maxValue = 0;
				if(courseSummary != null)
				{
					maxValue = courseSummary.CourseTime;

					if (courseSummary.ExamTime > maxValue)
					{
						maxValue = courseSummary.ExamTime;
					}

					if (courseSummary.BravatecCourseTime > maxValue)
					{
						maxValue = courseSummary.BravatecCourseTime;
					}

					if (courseSummary.BravatecExamTime > maxValue)
					{
						maxValue = courseSummary.BravatecExamTime;
					}

					if (courseSummary.CompanyCourseTime > maxValue)
					{
						maxValue = courseSummary.CompanyCourseTime;
					}

					if (courseSummary.CompanyExamTime > maxValue)
					{
						maxValue = courseSummary.CompanyExamTime;
					}
				}

				// Column 0, span 2, row 0, span 1: the header covers the course value and course
				// bar columns. The exam header below covers columns 3 and 4.
				g_CourseSummary.Children.Add(new FontLabel
				{
					Text = "Course Time",
					TextColor = DataManager.Options.Secondary,
					FontFamily = DataManager.Options.TextFamilyBold,
					FontSize = 15,
					HorizontalOptions = LayoutOptions.End,
					VerticalOptions = LayoutOptions.Center
				}, 0, 2, 0, 1);

				g_CourseSummary.Children.Add(new FontLabel
				{
					Text = "Exam Time",
					TextColor = DataManager.Options.Secondary,
					FontFamily = DataManager.Options.TextFamilyBold,
					FontSize = 15,
					HorizontalOptions = LayoutOptions.Start,
					VerticalOptions = LayoutOptions.Center
				}, 3, 5, 0, 1);

				//user
				string courseTime = "";
				if (courseSummary != null)
				{
					// Shows hours as hours.minutes by turning the two decimal digits from
					// hundredths into minutes. For example, 1.75 becomes "1.75", the digits "75"
					// give 75 * 60 / 100 = 45, and the text becomes "1.45". The same conversion is
					// repeated for the other five times.
					courseTime = Math.Round(courseSummary.CourseTime, 2, MidpointRounding.AwayFromZero).ToString("0.00", CultureInfo.InvariantCulture);

					// Takes the digits after the last point. With the "0.00" format, these are
					// always two characters, such as "05" for 2.05.
					string t = courseTime.Substring(courseTime.LastIndexOf(".") + 1);

					if (courseTime.Contains("."))
					{
						double newMinutes = 0;

						Double.TryParse(t, out newMinutes);
						double dminutes = 0;

						// A zero fraction, as in "3.00", keeps the formatted text as it is.
						if (newMinutes > 0)
						{
							// Rounds to whole minutes. For example, 0.99 gives 99 * 60 / 100 =
							// 59.4, which becomes 59, and "0.59" after the "00" format pads it.
							dminutes = Math.Round(newMinutes * 60 / 100, 0, MidpointRounding.AwayFromZero);

							courseTime = courseTime.Substring(0, courseTime.LastIndexOf(".")) + "." + dminutes.ToString("00");
						}
					}
					else
					{
						courseTime += ".00";
					}
				}
				g_CourseSummary.Children.Add(new FontLabel
				{
					Text = courseTime,
					TextColor = DataManager.Options.Secondary,
					FontFamily = DataManager.Options.TextFamilyBold,
					FontSize = 15,
					HorizontalOptions = LayoutOptions.Center,
					VerticalOptions = LayoutOptions.Center
				}, 0, 1);

				// Starts as a 1-unit-wide line at the right end of column 1. The timer later
				// scales it leftwards into a bar.
				BoxView bv_CourseTimeUser = new BoxView
				{
					HeightRequest = 30,
					WidthRequest = 1,
					HorizontalOptions = LayoutOptions.End,
					VerticalOptions = LayoutOptions.Center,
					BackgroundColor = DataManager.Options.Primary,
				};

				g_CourseSummary.Children.Add(bv_CourseTimeUser, 1, 1);

				g_CourseSummary.Children.Add(new FontLabel
				{
					Text = "User",
					TextColor = DataManager.Options.Secondary,
					FontFamily = DataManager.Options.TextFamilyBold,
					FontSize = (Device.RuntimePlatform == "iOS") ? 14 : 13,
					HorizontalOptions = LayoutOptions.Center,
					VerticalOptions = LayoutOptions.Center,
					HorizontalTextAlignment = TextAlignment.Center
				},2,1);

				// Starts at the left edge of column 3 so the exam bar grows rightwards, mirroring
				// the course bar.
				BoxView bv_CourseExamUser = new BoxView
				{
					HeightRequest = 30,
					WidthRequest = 1,
					HorizontalOptions = LayoutOptions.Start,
					VerticalOptions = LayoutOptions.Center,
					BackgroundColor = DataManager.Options.Primary,
				};

				g_CourseSummary.Children.Add(bv_CourseExamUser, 3, 1);

				//exam
				string examTime = "";

				if (courseSummary != null)
				{
					// The same hundredths-to-minutes conversion as the user's course time, applied
					// to the exam time.
					examTime = Math.Round(courseSummary.ExamTime, 2, MidpointRounding.AwayFromZero).ToString("0.00", CultureInfo.InvariantCulture);

					string t = examTime.Substring(examTime.LastIndexOf(".") + 1);

					if (examTime.Contains("."))
					{
						double newMinutes = 0;

						Double.TryParse(t, out newMinutes);
						double dminutes = 0;

						if (newMinutes > 0)
						{
							dminutes = Math.Round(newMinutes * 60 / 100, 0, MidpointRounding.AwayFromZero);

							examTime = examTime.Substring(0, examTime.LastIndexOf(".")) + "." + dminutes.ToString("00");
						}
					}
					else
					{
						examTime += ".00";
					}
				}

				g_CourseSummary.Children.Add(new FontLabel  //user
				{
					Text = examTime,
					TextColor = DataManager.Options.Secondary,
					FontFamily = DataManager.Options.TextFamilyBold,
					FontSize = 15,
					HorizontalOptions = LayoutOptions.Center,
					VerticalOptions = LayoutOptions.Center
				}, 4, 1);

				string companyCourseTime = "";
				if (courseSummary != null)
				{
					companyCourseTime = Math.Round(courseSummary.CompanyCourseTime, 2, MidpointRounding.AwayFromZero).ToString("0.00", CultureInfo.InvariantCulture);

					string t = companyCourseTime.Substring(companyCourseTime.LastIndexOf(".") + 1);

					if (companyCourseTime.Contains("."))
					{
						double newMinutes = 0;

						Double.TryParse(t, out newMinutes);
						double dminutes = 0;

						if (newMinutes > 0)
						{
							dminutes = Math.Round(newMinutes * 60 / 100, 0, MidpointRounding.AwayFromZero);

							companyCourseTime = companyCourseTime.Substring(0, companyCourseTime.LastIndexOf(".")) + "." + dminutes.ToString("00");
						}
					}
					else
					{
						companyCourseTime += ".00";
					}
				}
				g_CourseSummary.Children.Add(new FontLabel
				{
					Text = companyCourseTime,
					TextColor = DataManager.Options.Secondary,
					FontFamily = DataManager.Options.TextFamilyBold,
					FontSize = 15,
					HorizontalOptions = LayoutOptions.Center,
					VerticalOptions = LayoutOptions.Center
				}, 0, 2);

				BoxView bv_CourseTimeCompany = new BoxView
				{
					HeightRequest = 30,
					WidthRequest = 1,
					HorizontalOptions = LayoutOptions.End,
					VerticalOptions = LayoutOptions.Center,
					BackgroundColor = DataManager.Options.Primary,
				};

				g_CourseSummary.Children.Add(bv_CourseTimeCompany, 1, 2);

				g_CourseSummary.Children.Add(new FontLabel
				{
					Text = "Company Average",
					TextColor = DataManager.Options.Secondary,
					FontFamily = DataManager.Options.TextFamilyBold,
					FontSize = (Device.RuntimePlatform == "iOS")?14:13,
					HorizontalOptions = LayoutOptions.Center,
					VerticalOptions = LayoutOptions.Center,
					HorizontalTextAlignment = TextAlignment.Center
				}, 2, 2);

				BoxView bv_CourseExamCompany = new BoxView
				{
					HeightRequest = 30,
					WidthRequest = 1,
					HorizontalOptions = LayoutOptions.Start,
					VerticalOptions = LayoutOptions.Center,
					BackgroundColor = DataManager.Options.Primary,
				};

				g_CourseSummary.Children.Add(bv_CourseExamCompany, 3, 2);

				string companyExamTime = "";

				if(courseSummary != null)
				{
					companyExamTime = Math.Round(courseSummary.CompanyExamTime, 2, MidpointRounding.AwayFromZero).ToString("0.00", CultureInfo.InvariantCulture);

					string t = companyExamTime.Substring(companyExamTime.LastIndexOf(".") +1);

					if (companyExamTime.Contains("."))
					{
						double newMinutes = 0;

						Double.TryParse(t, out newMinutes);
						double dminutes = 0;

						if (newMinutes > 0)
						{
							dminutes = Math.Round(newMinutes * 60 / 100, 0, MidpointRounding.AwayFromZero);

							companyExamTime = companyExamTime.Substring(0, companyExamTime.LastIndexOf(".")) + "." + dminutes.ToString("00");
						}
					}
					else
					{
						companyExamTime += ".00";
					}
				}
				g_CourseSummary.Children.Add(new FontLabel
				{
					Text = companyExamTime,
					TextColor = DataManager.Options.Secondary,
					FontFamily = DataManager.Options.TextFamilyBold,
					FontSize = 15,
					HorizontalOptions = LayoutOptions.Center,
					VerticalOptions = LayoutOptions.Center
				},4,2);

				string bravatecCourseTime = "";
				if (courseSummary != null)
				{
					bravatecCourseTime = Math.Round(courseSummary.BravatecCourseTime, 2, MidpointRounding.AwayFromZero).ToString("0.00", CultureInfo.InvariantCulture);

					string t = bravatecCourseTime.Substring(bravatecCourseTime.LastIndexOf(".") + 1);

					if (bravatecCourseTime.Contains("."))
					{
						double newMinutes = 0;

						Double.TryParse(t, out newMinutes);
						double dminutes = 0;

						if (newMinutes > 0)
						{
							dminutes = Math.Round(newMinutes * 60 / 100, 0, MidpointRounding.AwayFromZero);

							bravatecCourseTime = bravatecCourseTime.Substring(0, bravatecCourseTime.LastIndexOf(".")) + "." + dminutes.ToString("00");
						}
					}
					else
					{
						bravatecCourseTime += ".00";
					}
				}
				g_CourseSummary.Children.Add(new FontLabel
				{
					Text = bravatecCourseTime,
					TextColor = DataManager.Options.Secondary,
					FontFamily = DataManager.Options.TextFamilyBold,
					FontSize = 15,
					HorizontalOptions = LayoutOptions.Center,
					VerticalOptions = LayoutOptions.Center
				}, 0, 3);

				BoxView bv_CourseTimeWorld = new BoxView
				{
					HeightRequest = 30,
					WidthRequest = 1,
					HorizontalOptions = LayoutOptions.End,
					VerticalOptions = LayoutOptions.Center,
					BackgroundColor = DataManager.Options.Primary,
				};

				g_CourseSummary.Children.Add(bv_CourseTimeWorld, 1, 3);

				g_CourseSummary.Children.Add(new FontLabel
				{
					Text = "World Average",
					TextColor = DataManager.Options.Secondary,
					FontFamily = DataManager.Options.TextFamilyBold,
					FontSize = (Device.RuntimePlatform == "iOS") ? 14 : 13,
					HorizontalOptions = LayoutOptions.Center,
					VerticalOptions = LayoutOptions.Center,
					HorizontalTextAlignment = TextAlignment.Center
				}, 2, 3);

				BoxView bv_CourseExamWorld = new BoxView
				{
					HeightRequest = 30,
					WidthRequest = 1,
					HorizontalOptions = LayoutOptions.Start,
					VerticalOptions = LayoutOptions.Center,
					BackgroundColor = DataManager.Options.Primary,
				};

				g_CourseSummary.Children.Add(bv_CourseExamWorld, 3, 3);

				string bravatecExamTime = "";

				if(courseSummary != null)
				{
					bravatecExamTime = Math.Round(courseSummary.BravatecExamTime, 2, MidpointRounding.AwayFromZero).ToString("0.00", CultureInfo.InvariantCulture);

					string t = bravatecExamTime.Substring(bravatecExamTime.LastIndexOf(".") + 1);

					if (bravatecExamTime.Contains("."))
					{
						double newMinutes = 0;

						Double.TryParse(t, out newMinutes);
						double dminutes = 0;

						if (newMinutes > 0)
						{
							dminutes = Math.Round(newMinutes * 60 / 100, 0, MidpointRounding.AwayFromZero);

							bravatecExamTime = bravatecExamTime.Substring(0, bravatecExamTime.LastIndexOf(".")) + "." + dminutes.ToString("00");
						}
					}
					else
					{
						bravatecExamTime += ".00";
					}
				}

				g_CourseSummary.Children.Add(new FontLabel  //world
				{
					Text = bravatecExamTime,
					TextColor = DataManager.Options.Secondary,
					FontFamily = DataManager.Options.TextFamilyBold,
					FontSize = 15,
					HorizontalOptions = LayoutOptions.Center,
					VerticalOptions = LayoutOptions.Center
				}, 4, 3);

				// Added without a position, so it goes to row 0 of g_Stats.
				g_Stats.Children.Add(g_CourseSummary);

				g_Stats.Children.Add(new BoxView
				{
					BackgroundColor = Color.LightGray,
					HeightRequest = 1,
					VerticalOptions = LayoutOptions.Start,
					HorizontalOptions = LayoutOptions.FillAndExpand,
					Margin = 0,
				}, 0, 1);

				StackLayout sl_CurrentDetails = new StackLayout
				{
					Padding = new Thickness(0, 15, 0, 0)
				};

				// Each label drives one case in the switch below. A label without a case gets an
				// empty value.
				List<string> l_Names = new List<string>
				{
					"Course Progress",
					"Last Accessed",
					"Correct Answers",
					"Course Time",
					"Exam Time"
				};

				foreach (string name in l_Names)
				{
					StackLayout sl_Temp = new StackLayout
					{
						Orientation = StackOrientation.Horizontal,
						Padding = 10,
						Spacing = 10,
						HorizontalOptions = LayoutOptions.Center
					};

					sl_Temp.Children.Add(new FontLabel
					{
						Text = name,
						TextColor = DataManager.Options.DarkText,
						FontFamily = DataManager.Options.TextFamily,
						FontSize = 15,
						HorizontalOptions = LayoutOptions.Center,
						VerticalOptions = LayoutOptions.Center
					});

					sl_Temp.Children.Add(new FontLabel
					{
						Text = "-",
						TextColor = DataManager.Options.DarkText,
						FontFamily = DataManager.Options.TextFamily,
						FontSize = 15,
						HorizontalOptions = LayoutOptions.Center,
						VerticalOptions = LayoutOptions.Center
					});

					string value = "";
					// Missing values stay empty, except Last Accessed, which shows "N/A".
					switch (name)
					{
						case "Course Progress":
							if (cs_CourseStat.PercentPagesComplete.HasValue)
							{
								// Rounded to a whole percent. For example, 66.5 becomes "67%".
								value = Math.Round(cs_CourseStat.PercentPagesComplete.Value, 0, MidpointRounding.AwayFromZero) + "%";
							}
							break;
						case "Last Accessed":
							if (cs_CourseStat.ActionDate.HasValue)
							{
								// Formatted with a day/month/two-digit-year pattern.
								value = cs_CourseStat.ActionDate.Value.ToString("dd/MM/yy");
							}
							else
							{
								value = "N/A";
							}
							break;
						case "Correct Answers":
							if (cs_CourseStat.PercentQuestionsCorrect.HasValue)
							{
								// Kept to two decimals, unlike progress. For example, 83.333
								// becomes "83.33%".
								value = Math.Round(cs_CourseStat.PercentQuestionsCorrect.Value, 2, MidpointRounding.AwayFromZero) + "%";
							}
							break;
						case "Course Time":
							if (cs_CourseStat.CourseTime.HasValue)
							{
								// Shown in whole minutes from the CourseStat. The summary grid
								// above uses the summary's values instead.
								value = Math.Round(cs_CourseStat.CourseTime.Value, 0, MidpointRounding.AwayFromZero) + " minutes";
							}
							break;
						case "Exam Time":
							if (cs_CourseStat.ExamTime.HasValue)
							{
								value = Math.Round(cs_CourseStat.ExamTime.Value, 0, MidpointRounding.AwayFromZero) + " minutes";
							}
							break;
						default:
							break;
					}

					sl_Temp.Children.Add(new FontLabel
					{
						Text = value,
						TextColor = DataManager.Options.DarkText,
						FontFamily = DataManager.Options.TextFamilyBold,
						FontSize = 15,
						HorizontalOptions = LayoutOptions.Center,
						VerticalOptions = LayoutOptions.Center
					});

					sl_CurrentDetails.Children.Add(sl_Temp);
				}

				// Shares row 1 with the separator, which is start-aligned, so it draws as a line
				// above the details.
				g_Stats.Children.Add(sl_CurrentDetails, 0, 1);
				// A single delayed run of 500 ms, presumably to give the grid time to size before
				// the bars animate. The timer callback runs on the main thread.
				Device.StartTimer(TimeSpan.FromMilliseconds(500), () =>
				{
					// Guards the screenWidth / maxValue division. With no summary or all-zero
					// times, the bars stay as thin lines.
					if(maxValue > 0 && courseSummary!= null)
					{
						// The bar length in units. For example, with screenWidth 80, maxValue 4
						// and CourseTime 2, the width is 80 / 4 * 2 = 40.
						double width = ((screenWidth / maxValue) * courseSummary.CourseTime);
						// Height is divided by the same factor the scale is about to grow by, so
						// the bar keeps roughly its 30-unit height after scaling. For a width of
						// 40, the height becomes 0.75, and at scale 41 it draws about 31 units
						// tall.
						bv_CourseTimeUser.HeightRequest /= width;
						
						// Scaling grows the view around its centre. Shifting the course bar left
						// by half its length keeps its right end at the column edge. The exam bars
						// shift right for the same reason.
						bv_CourseTimeUser.TranslationX = -width / 2;

						// RelScaleTo adds width to the current Scale over 500 ms with cubic
						// easing. The 1-unit-wide line grows to about width + 1 units long.
						bv_CourseTimeUser.RelScaleTo(width, 500, Easing.CubicOut);

						double width2 = ((screenWidth / maxValue) * courseSummary.ExamTime);
						bv_CourseExamUser.HeightRequest /= width2;
						
						bv_CourseExamUser.TranslationX = width2 / 2;

						bv_CourseExamUser.RelScaleTo(width2, 500, Easing.CubicOut);

						double width3 = ((screenWidth / maxValue) * courseSummary.CompanyCourseTime);
						bv_CourseTimeCompany.HeightRequest /= width3;

						bv_CourseTimeCompany.TranslationX = -width3 / 2;

						bv_CourseTimeCompany.RelScaleTo(width3, 500, Easing.CubicOut);

						double width4 = ((screenWidth / maxValue) * courseSummary.CompanyExamTime);
						bv_CourseExamCompany.HeightRequest /= width4;
						
						bv_CourseExamCompany.TranslationX = width4 / 2;

						bv_CourseExamCompany.RelScaleTo(width4, 500, Easing.CubicOut);

						double width5 = ((screenWidth / maxValue) * courseSummary.BravatecCourseTime);
						bv_CourseTimeWorld.HeightRequest /= width5;

						bv_CourseTimeWorld.TranslationX = -width5 / 2;

						bv_CourseTimeWorld.RelScaleTo(width5, 500, Easing.CubicOut);

						double width6 = ((screenWidth / maxValue) * courseSummary.BravatecExamTime);
				
						bv_CourseExamWorld.TranslationX = width6 / 2;
						bv_CourseExamWorld.HeightRequest /= width6;

						bv_CourseExamWorld.RelScaleTo(width6, 500, Easing.CubicOut);
					}
					// Returning false stops the timer after this single run.
					return false;
				});
			});
		}

		void DrawAnswers()
		{
			// Removes the loading spinner, or previously drawn answers, before rebuilding.
			sl_Answers.Children.Clear();

			// Keeps one answer per Reference: the last one in list order. For example, two rows
			// for the same reference leave only the later one. The de-duplicated list replaces the
			// field, so the cache used by the tab handler stays de-duplicated.
			l_CourseAnswers = l_CourseAnswers.GroupBy(g => g.Reference).Select(s => s.Last()).ToList();

			// Ordered by Reference for display. The cached list itself keeps its grouped order.
			foreach (var a in l_CourseAnswers.OrderBy(o => o.Reference))
			{
				// Two columns: a 50-unit icon column and the text. Two auto rows hold the question
				// line and the answer value.
				Grid g_Temp = new Grid();
				g_Temp.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50, GridUnitType.Absolute) });
				g_Temp.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

				g_Temp.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
				g_Temp.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });

				// Added without a position, so the icon goes to column 0, row 0. It shows a tick
				// for correct answers and the failed icon otherwise, both loaded as embedded
				// resources from this assembly.
				g_Temp.Children.Add(new CachedImageExtended
				{
					HorizontalOptions = LayoutOptions.Center,
					VerticalOptions = LayoutOptions.Center,
					DownsampleToViewSize = true,
					HeightRequest = 30,
					WidthRequest = 30,
					Margin = 5,
					Aspect = Aspect.AspectFit,
					Source = (a.IsCorrect) ? ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.tick2.png", typeof(StatsIndividualDetail).Assembly) : ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.FailedCourseIcon.png", typeof(StatsIndividualDetail).Assembly)
				});

				g_Temp.Children.Add(new FontLabel
				{
					Text = a.Reference + " - " + a.Question,
					TextColor = DataManager.Options.DarkText,
					FontFamily = DataManager.Options.TextFamily,
					FontSize = 15,
					HorizontalOptions = LayoutOptions.Start,
					VerticalOptions = LayoutOptions.Center
				}, 1, 0);

				// The answer value sits under the question, in column 1, row 1.
				g_Temp.Children.Add(new FontLabel
				{
					Text = a.Value,
					TextColor = DataManager.Options.DarkGrey,
					FontFamily = DataManager.Options.TextFamily,
					FontSize = 15,
					HorizontalOptions = LayoutOptions.Start,
					VerticalOptions = LayoutOptions.Center
				}, 1, 1);

				sl_Answers.Children.Add(g_Temp);

				// Each answer adds two children, its grid and a separator, so the child count is
				// zero only when there were no answers.
				sl_Answers.Children.Add(new BoxView
				{
					BackgroundColor = Color.LightGray,
					HeightRequest = 1,
					VerticalOptions = LayoutOptions.End,
					HorizontalOptions = LayoutOptions.FillAndExpand,
					Margin = 0,
				});
			}

			// An empty list, from no summary, no results or a failed load, shows "No Answers"
			// instead of a blank view.
			if (sl_Answers.Children.Count == 0)
			{
				sl_Answers.Children.Add(new FontLabel
				{
					Text = "No Answers",
					TextColor = DataManager.Options.DarkText,
					FontFamily = DataManager.Options.TextFamily,
					FontSize = 15,
					HorizontalOptions = LayoutOptions.Center,
					VerticalOptions = LayoutOptions.Center,
					Margin = new Thickness(0, 40, 0, 0)
				});
			}
		}

		#region callbacks

		/// <summary>
		/// Completion callback shared by all three reset procedures. It does not inspect result, so
		/// any completion is reported as success.
		/// </summary>
		void CourseResetCompleted(IAsyncResult result)
		{
			try
			{
				// Marshalled to the main thread because the alert and the indicator are UI
				// elements.
				Device.BeginInvokeOnMainThread(() =>
				{
					// Marks the shared CourseStat as reset. A page built later from the same
					// object fails the CourseReset == 0 check and shows no reset button.
					cs_CourseStat.CourseReset = 1;
					DisplayAlert("Success", "This course has been reset. NB. Stats can take approx 2 hours to update", "OK");
					ai_Loading.IsRunning = false;
					ai_Loading.IsVisible = false;
				});
			}
			catch (Exception e)
			{
				// Only exceptions thrown while queuing the main-thread work reach this handler.
				// Anything inside the lambda runs later, outside this try block.
				DataManager.GenericFaultHandling(e);
				return;
			}
		}

		#endregion
	}
}

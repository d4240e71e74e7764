/*
 * Shows the courses of one category as tappable rows and launches a tapped course in a
 * CourseViewer. The constructor keeps each valid product whose ProductId is listed in l_Courses
 * and that has a ProductsUsed entry. Each kept product gets a row with its title and status; with
 * none, a "No Courses" label shows instead. A tap passes through OpenCourse, which picks an HTML5
 * or SCORM launch or explains why neither is possible, then CheckConnectionBeforeLaunch, then
 * LaunchCourse. LaunchCourse asks the server for an SSO value and opens the viewer on it.
 * _isNavigating turns away taps while a launch is under way.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Bravatec.Xamarin.Forms;
using Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
	/// <summary>
	/// The courses of one CoursesMenu category: each course with its status, tapping one launches it in the CourseViewer
	/// </summary>
	public class MIRIVOCourses : ContentPage
	{
		private DataManager DataManager;
		private StackLayout sl_CourseList;
		/// <summary>
		/// Set when LaunchCourse starts. Cleared once the viewer has been pushed, or when reading
		/// the server result fails.
		/// </summary>
		private bool _isNavigating = false;

		/// <param name="DisplayOrder">Display order of the category in CoursesMenu</param>
		/// <param name="l_Courses">ProductIds of the category's courses</param>
		public MIRIVOCourses(int DisplayOrder, List<string> l_Courses, DataManager dataManager)
		{
			DataManager = dataManager;

			Title = "Courses";
			// ClassId carries the category's display order as text.
			ClassId = DisplayOrder.ToString();
			BackgroundColor = Color.FromRgb(217, 217, 217);

			sl_CourseList = new StackLayout
			{
				Padding = 0,
				Spacing = 3
			};

			// ProductIds are compared as strings, so l_Courses must hold their ToString form, e.g.
			// "42".
			foreach (ValidProduct vp in DataManager.l_ValidProducts.Where(w => l_Courses.Contains(w.ProductId.ToString())))
			{
				ProductsUsed pu = DataManager.l_ProductsUsed.FirstOrDefault(f => f.ProductId == vp.ProductId);

				// A product with no ProductsUsed entry gets no row.
				if (pu == null)
				{
					continue;
				}

				Grid g_Course = new Grid
				{
					Padding = new Thickness(14, 10),
					ColumnSpacing = 5,
					BackgroundColor = Color.White
				};
				g_Course.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
				g_Course.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) });

				g_Course.Children.Add(new Label
				{
					Text = pu.Title,
					FontSize = 15,
					TextColor = Color.FromRgb(100, 105, 111),
					VerticalOptions = LayoutOptions.Center
				}, 0, 0);

				// For "Part Complete" or "Incomplete" the percentage shows, e.g. 40 gives "40%";
				// any other status shows its own text.
				g_Course.Children.Add(new Label
				{
					Text = (new string[] { "Part Complete", "Incomplete" }).Contains(vp.CurrentStatus) ? vp.PercentageComplete + "%" : vp.CurrentStatus,
					FontSize = 13,
					TextColor = Color.FromRgb(22, 152, 199),
					VerticalOptions = LayoutOptions.Center
				}, 1, 0);

				g_Course.GestureRecognizers.Add(new TapGestureRecognizer
				{
					Command = new Command(() => OpenCourse(pu))
				});

				sl_CourseList.Children.Add(g_Course);
			}

			if (sl_CourseList.Children.Count == 0)
			{
				sl_CourseList.Children.Add(new Label
				{
					Text = "No Courses",
					FontSize = 16,
					TextColor = DataManager.Options.DarkText,
					HorizontalOptions = LayoutOptions.Center,
					Margin = new Thickness(0, 20)
				});
			}

			Content = new ScrollView
			{
				Padding = 0,
				Content = sl_CourseList
			};
		}

		private void OpenCourse(ProductsUsed pu)
		{
			if (_isNavigating)
			{
				return;
			}

			// An HTML5 live course that is enabled comes first, then a SCORM launch URL. Otherwise
			// the attempt is logged and an alert shows the product's disabled title and reason, or
			// default texts when those are blank.
			if (pu.HTML5Live == 1 && pu.Enabled)
			{
				CheckConnectionBeforeLaunch(pu.ProductId, pu.CustomCourseId, pu.Title, false);
			}
			else if (!string.IsNullOrWhiteSpace(pu.ScormLaunchUrl))
			{
				CheckConnectionBeforeLaunch(pu.ProductId, pu.CustomCourseId, pu.Title, true);
			}
			else
			{
				DataManager.RecordActivity(34, "Courses - Attempted Launch ProductId:" + pu.ProductId.ToString());
				DisplayAlert(string.IsNullOrWhiteSpace(pu.DisabledTitle) ? "This course is not available on this platform." : pu.DisabledTitle, string.IsNullOrWhiteSpace(pu.DisabledReason) ? "You need to take this course on a Silverlight enabled computer." : pu.DisabledReason, "OK");
			}
		}

		private async void CheckConnectionBeforeLaunch(int ProductId, int CustomCourseId, string Title, bool Scorm)
		{
			string s_Connection = DependencyService.Get<ISettingsManager>().InternetConnectionStatus();

			// The settings manager's text is compared exactly. "no connection" blocks the launch,
			// and "cellular" asks first, where Cancel stops. Any other value launches straight
			// away.
			if (s_Connection == "no connection")
			{
				await DisplayAlert("No internet connection", "You must have an internet connection to use this app", "OK");
				return;
			}

			if (s_Connection == "cellular" && !await DisplayAlert("Warning", "We recommend courses are taken on a WiFi connection as they may use a large amount of data", "Continue", "Cancel"))
			{
				return;
			}

			LaunchCourse(ProductId, CustomCourseId, Title, Scorm);
		}

		private void LaunchCourse(int ProductId, int CustomCourseId, string Title, bool Scorm)
		{
			_isNavigating = true;

			DataManager.RecordActivity(34, "Courses - Launch ProductId:" + ProductId.ToString());

			// The key is course id, single id and multi user id joined by "-", with 0 for a
			// missing user. A CustomCourseId above 0 replaces the ProductId. E.g. custom 0,
			// product 12, no single user, multi user 7 gives "12-0-7".
			string s_Key = (CustomCourseId > 0 ? CustomCourseId.ToString() : ProductId.ToString()) + "-" + (DataManager.SingleUser != null ? DataManager.SingleUser.SingleId.ToString() : "0") + "-" + (DataManager.MultiUser != null ? DataManager.MultiUser.MultiUserId.ToString() : "0");

			// The Guid text names the launch kind: "Custom " when CustomCourseId > 0, else "Scorm
			// " for SCORM. The runtime platform follows.
			DataManager.DataAccess.GetData("SsoSet", new List<Param>() { new Param("Session", DataManager.SessionId), new Param("Key", s_Key), new Param("Guid", "Launch " + (CustomCourseId > 0 ? "Custom " : Scorm ? "Scorm " : "") + "Course inside app - " + Device.RuntimePlatform) }, result =>
			{
				try
				{
					string s_SsoGuid = DataManager.DataAccess.GetObject<StringResult>(result).Value;

					Device.BeginInvokeOnMainThread(() =>
					{
						CourseViewer courseViewer = new CourseViewer(DataManager, Title);
						Navigation.PushAsync(courseViewer);

						// SCORM is tested before the custom id here, the reverse of the Guid text.
						// A SCORM launch with a custom id therefore opens ScormLaunchFramed.
						if (Scorm)
						{
							courseViewer.wv_WebView.Source = DataManager.Options.ConsoleRootUrl + "/ScormLaunchFramed.aspx?SSO=" + s_SsoGuid;
						}
						else if (CustomCourseId > 0)
						{
							courseViewer.wv_WebView.Source = "https://customcourse.coursehost.example/?sso=" + s_SsoGuid;
						}
						else
						{
							courseViewer.wv_WebView.Source = DataManager.Options.ConsoleRootUrl + "/course/squirrel.aspx?sso=" + s_SsoGuid;
						}

						_isNavigating = false;
					});
				}
				catch (Exception e)
				{
					// On failure the flag is cleared first so later taps still work. The exception
					// then goes to GenericFaultHandling.
					_isNavigating = false;
					DataManager.GenericFaultHandling(e);
				}
			});
		}
	}
}

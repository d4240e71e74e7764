/*
 * Builds the menu from the data manager's options, wraps it in a new coloured NavigationPage and
 * makes that wrapper Application.Current.MainPage. Handlers on the wrapper force a garbage
 * collection after each push and pop, dispose a popped VideoPlayer, and refresh a Courses page
 * when a CourseViewer is popped.
 */
using System;
using Xamarin.Forms;
using Bravatec.Xamarin.Forms.Menu;
using System.Linq;
using Bravatec.Xamarin.Shell;

namespace LanlaLia.Pages
{
	/// <summary>
	/// Navigation container that wraps the app Menu in a navigation page to handle
	/// some actions and allow the Conseal menu functionality.
	/// </summary>
	public class NavContainer : NavigationPage
	{
        /// <summary>
        /// Public so App.OnResume can reach the menu when a NavContainer sits on a login page's
        /// modal stack.
        /// </summary>
        public Bravatec.Xamarin.Forms.Menu.Menu m_Menu;

        public NavContainer(DataManager dataManager)
        {
            Options options = dataManager.Options;
            m_Menu = new Bravatec.Xamarin.Forms.Menu.Menu(options.MenuData, dataManager);

            NavigationPage conseal = new NavigationPage(m_Menu);
            conseal.BarBackgroundColor = options.NavBarBackground;
            conseal.BarTextColor = options.NavBarText;

            Application.Current.MainPage = conseal;
            GC.Collect();

            conseal.Pushed += (sender, e) =>
            {
                GC.Collect();
            };

            conseal.Popped += (sender, e) =>
            {
                if (e.Page is VideoPlayer)
                {
                    ((VideoPlayer)e.Page).Dispose();
                }

                if (e.Page is CourseViewer)
                {
                    // The navigation stack runs from root to top, so LastOrDefault picks the
                    // Courses page closest to the top after the pop; null when none remains.
                    Courses lastCoursePage = conseal.Navigation.NavigationStack.Where(w => w is Courses).Cast<Courses>().LastOrDefault();

					if (lastCoursePage != null)
					{
                        lastCoursePage.GetValidCombinedProducts();
					}
                }

                GC.Collect();
            };
        }
	}
}

using System.Linq;
using Xunit;

namespace Prometheus.Tests
{
	/// <summary>The jobs of the app's shell, each run through the host's commands as a user would.</summary>
	public class ShellJobTests
	{
		[Fact]
		public void FirstLaunchLoadsTheConfigurationAndTheBusinessThenRetryRecoversFromAServerError()
		{
			using var run = new AppRun(s => { s.Failing.Add("api_activity_profile.php"); s.Configuration["id_template_menu_app"] = "3"; });
			run.Sees("FirstLoadPage");
			Assert.True(run.Called("api_app_configuration.php"));
			lock (run.State) run.State.Failing.Clear();
			run.Shows("tap " + global::Prometheus.Resources.Strings.Get("Retry", "it"), "Bar Aurora", "Benvenuto al Bar Aurora");
			Assert.True(run.Called("api_activity_profile.php"));
			// the menu follows the configured menu theme
			run.Shows("tap menu", "(MenuThirdTheme.MenuPage)");
		}

		[Fact]
		public void LaterLaunchShowsTheHomeCmsPageStraightAway()
		{
			using var run = new AppRun();
			run.Sees("Benvenuto al Bar Aurora");
			lock (run.State) run.State.Calls.Clear();
			Assert.DoesNotContain("FirstLoadPage", run.Relaunch());
			run.Sees("Benvenuto al Bar Aurora");
			Assert.True(run.Called("api_dynamic_page.php"));
		}
	
		[Fact]
		public void NotificationsListWithTheBadgeOpenOneAndDeleteOne()
		{
			using var run = new AppRun();
			run.Sees("badge: 2");
			run.Shows("tap NotificationIcon", "row: Aperitivo Aurora", "row: Nuovo menu");
			// the notification's push replays: a go_to_home push while the app runs is an alert
			run.Shows("tap Aperitivo Aurora", "Vai alla Home");
			run.Do("tap Chiudi");
			run.Do("tap Cancella Nuovo menu");
			Assert.DoesNotContain("Nuovo menu", run.Screen);
			Assert.True(run.Called("api_notification_list.php:delete_notification"));
		}

		[Fact]
		public void SearchListsCategoriesAndResultsThatOpen()
		{
			using var run = new AppRun();
			run.Shows("tap SearchIcon", "row: Caffetteria", "row: Pasticceria");
			run.Shows("type caffè into Cerca", "row: Caffè espresso", "row: Cappuccino");
			Assert.DoesNotContain("Cornetto", run.Screen);
			run.Shows("tap Caffè espresso", "Miscela arabica della casa");
		}
	}
}

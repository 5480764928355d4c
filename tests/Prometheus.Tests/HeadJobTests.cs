/*
 * Starts the app through its Android head and checks when launch-time permissions are requested
 * and how a social sign-in is answered.
 */
using Xunit;

namespace Prometheus.Tests
{
	/// <summary>The Android head's jobs, as the host starts the app through it (SplashActivity, then MainActivity).</summary>
	public class HeadJobTests
	{
		[Fact]
		public void PermissionsAreAskedOnceAtTheFirstLaunchAfterTheFirstLoad()
		{
			using var run = new AppRun();
			// The first launch does not ask for permissions. The second asks for storage and
			// camera, and every later launch asks nothing.
			Assert.DoesNotContain("permissions asked", run.Screen);
			run.Relaunch();
			run.Sees("permissions asked: android.permission.READ_EXTERNAL_STORAGE, android.permission.WRITE_EXTERNAL_STORAGE, android.permission.CAMERA");
			Assert.DoesNotContain("permissions asked", run.Relaunch());
		}

		[Fact]
		public void TheFacebookSignInAnswersNotSignedInAndTheLoginPageStays()
		{
			using var run = new AppRun(s => s.Activity["has_facebook_login"] = true);
			run.Menu("row: Login");
			run.Do("tap Login");
			// The sign-in answers not signed in, so the login page stays open and no social login
			// call reaches the backend.
			run.Shows("tap Login con Facebook", "(Activity.LoginPage)", "LOGIN");
			Assert.False(run.Called("api_app_social_login.php"));
		}
	}
}

/*
 * Launcher and deep-link entry activity, declared NoHistory and SingleTask. On resume, if
 * MainActivity already exists, it forwards URL data to HandleIntent or push extras to
 * HandlePushIntent and finishes. Otherwise it starts MainActivity with the same extras and data
 * copied over, flagging a push launch. That start runs as a continuation of an empty task on the
 * UI synchronization context, so it executes after OnResume returns.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using AndroidX.AppCompat.App;
using Android.OS;
using Android.Util;
using System.Threading.Tasks;
using static Android.Views.View;

namespace Prometheus.Droid
{
    [Activity(Theme = "@style/MyTheme.Splash", MainLauncher = true, NoHistory = true, ScreenOrientation = ScreenOrientation.Portrait, LaunchMode = LaunchMode.SingleTask)]
    [IntentFilter(new[] { Android.Content.Intent.ActionView }, DataScheme = "sampleapp", Categories = new[] { Android.Content.Intent.CategoryDefault, Android.Content.Intent.CategoryBrowsable })]
    [IntentFilter(new[] { Android.Content.Intent.ActionView }, DataSchemes = new[] { "https", "http" }, DataHosts = new[] { "sampleapp.console.example" }, Categories = new[] { Android.Content.Intent.CategoryDefault, Android.Content.Intent.CategoryBrowsable })]
    [IntentFilter(new[] { "OPEN_MAIN_ACTIVITY" }, Categories = new[] { Android.Content.Intent.CategoryDefault, Android.Content.Intent.CategoryBrowsable })]
    public class SplashActivity : AndroidX.AppCompat.App.AppCompatActivity
    {
        static readonly string TAG = "X:" + typeof(SplashActivity).Name;

        // Android calls this persistable overload only for activities declared persistable, so an
        // ordinary launch may not log here.
        public override void OnCreate(Bundle savedInstanceState, PersistableBundle persistentState)
        {
            base.OnCreate(savedInstanceState, persistentState);

            Log.Debug(TAG, "SplashActivity.OnCreate");
        }

        protected override void OnResume()
        {
            base.OnResume();

            // The task body does nothing. It exists only so the continuation below can be queued
            // onto the UI context.
            Task startupWork = new Task(() =>
            {
                return;                
            });                        

            if (MainActivity.Instance != null)
            {
                if (Intent != null && Intent.Data != null)
                {
                    MainActivity.Instance.HandleIntent(Intent);
                    // Clearing Intent stops the extras check below from handling the same intent.
                    // When an intent has both data and extras, only HandleIntent runs.
                    Intent = null;
                }

                if (Intent != null && Intent.Extras != null)
                {
                    MainActivity.Instance.HandlePushIntent(Intent);
                    Intent = null;
                }   
                
                Finish();
                return;
            }
            else {                
                // OnResume runs on the UI thread, so the captured context makes the continuation,
                // including StartActivity, run there too.
                startupWork.ContinueWith(t =>
                {
                    Intent intent = new Intent(Application.Context, typeof(MainActivity));

                    if (Intent != null)
                    {
                        if (Intent.Extras != null)
                        {
                            // MainApplication keeps Launching instead of overwriting it with the
                            // current status when the push is processed.
                            Prometheus.AppStatusWhenPush = AppStatus.Launching;
                            intent.PutExtras(Intent.Extras);
                        }
                        if (Intent.Data != null)
                        {
                            intent.SetData(Intent.Data);
                        }
                    }

                    // A later OnResume then finds no intent and won't forward the same extras or
                    // data again.
                    Intent = null;
                    Log.Debug(TAG, "Work is finished - start Activity1.");
                    StartActivity(intent);
                }, TaskScheduler.FromCurrentSynchronizationContext());                
            }

            // The continuation is already attached, so starting the task queues it.
            startupWork.Start();
        }
    }
}

// Stand-in of Xamarin.Forms.Platform.Android (Xamarin.Forms' Android platform, not served here): Forms.Init and the activity that loads the app and passes its life on to it (start, sleep, resume). It draws nothing: the host's text screen draws the pages.
using System;
using System.Linq;
using Android.OS;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
	[AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
	public sealed class ExportRendererAttribute : HandlerAttribute
	{
		public ExportRendererAttribute(Type handler, Type target) : base(handler, target) { }
	}

	public static class Forms
	{
		public static Android.Content.Context Context { get; private set; }
		public static bool IsInitialized { get; private set; }

		/// <summary>Registers the renderers that the loaded assemblies export.</summary>
		public static void Init(Android.Content.Context activity, Bundle bundle)
		{
			Context = activity;
			if (IsInitialized) return;
			Registrar.RegisterAll(new[] { typeof(ExportRendererAttribute) });
			IsInitialized = true;
		}
	}
}

namespace Xamarin.Forms.Platform.Android
{
	public class FormsAppCompatActivity : AndroidX.AppCompat.App.AppCompatActivity
	{
		Application application;
		bool started, sleeping;

		public static int TabLayoutResource { get; set; }
		public static int ToolbarResource { get; set; }

		protected void LoadApplication(Application application)
		{
			this.application = application;
			Application.Current = application;
		}

		protected override void OnStart()
		{
			base.OnStart();
			if (started) return;
			started = true;
			application?.SendStart();
		}

		protected override void OnPause()
		{
			base.OnPause();
			if (sleeping) return;
			sleeping = true;
			application?.SendSleep();
		}

		protected override void OnResume()
		{
			base.OnResume();
			if (!sleeping) return;
			sleeping = false;
			application?.SendResume();
		}

		/// <summary>The back key goes to the modal page on top (popped when it does not handle it), else to the main page; unhandled, the activity finishes.</summary>
		public override void OnBackPressed()
		{
			var modal = application?.MainPage?.Navigation.ModalStack.LastOrDefault();
			if (modal != null)
			{
				if (!modal.SendBackButtonPressed()) application.MainPage.Navigation.PopModalAsync();
				return;
			}
			if (application?.MainPage?.SendBackButtonPressed() != true) base.OnBackPressed();
		}
	}
}

// The user's hand on the phone: each command line does what a touch, a key or an incoming intent does on Android.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Acr.UserDialogs;
using Newtonsoft.Json.Linq;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using ZXing.Net.Mobile.Forms;
using App = Prometheus.Prometheus;

namespace Host
{
	public static partial class HostApp
	{
		static bool sleeping;

		/// <summary>Runs one command; returns the screen once the app has settled (a link may pass HandleOpenUrl twice, 700 ms each), or a one-line error.</summary>
		public static string Step(string line)
		{
			line = line.Trim();
			var space = line.IndexOf(' ');
			var verb = space < 0 ? line : line.Substring(0, space);
			var arg = space < 0 ? "" : line.Substring(space + 1).Trim();
			string error;
			try { error = Loop.Invoke(() => Run(verb.ToLowerInvariant(), arg)); }
			catch (Exception e) { error = e.GetType().Name + ": " + e.Message; }
			return error != null ? "error: " + error + "\n" : Settle(verb == "link" || verb == "push" ? 1600 : 1000);
		}

		static string Run(string verb, string arg)
		{
			Sync();
			switch (verb)
			{
				case "screen": return null;
				case "tap": return Tap(arg);
				case "type": return Split(arg, " into ", out var text, out var field) ? TypeInto(text, field) : "usage: type TEXT into FIELD";
				case "pick": return Split(arg, " in ", out var option, out var picker) && Find(Inputs(), picker) != null ? Pick(option, picker) : PickFile(arg);
				case "toggle": return Toggle(arg);
				case "answer": return Answer(arg);
				case "back": return Back();
				case "link": return Link(arg);
				case "web": return WebLink(arg);
				case "push": return Push(arg);
				case "scan": return Scan(arg);
				case "locate": return Locate(arg);
				case "scroll": return Scroll();
				case "sleep": if (!sleeping) { sleeping = true; Droid.Pause(); } return null;
				case "resume": Resume(); return null;
				default: return "unknown command '" + verb + "' (tap, type, pick, toggle, answer, back, link, push, scan, locate, scroll, sleep, resume, screen, quit)";
			}
		}

		static bool Split(string arg, string sep, out string left, out string right)
		{
			var i = arg.LastIndexOf(sep, StringComparison.OrdinalIgnoreCase);
			left = i < 0 ? arg : arg.Substring(0, i).Trim();
			right = i < 0 ? "" : arg.Substring(i + sep.Length).Trim();
			return i >= 0;
		}

		static bool Eq(string a, string b) => b != null && string.Equals(a?.Trim(), b.Trim(), StringComparison.OrdinalIgnoreCase);
		static bool Has(string a, string b) => a != null && a.IndexOf(b, StringComparison.OrdinalIgnoreCase) >= 0;

		/// <summary>The item named by text: an exact text, name or label first, then one that contains it.</summary>
		static Item Find(IEnumerable<Item> items, string text)
		{
			var list = items.ToList();
			return list.FirstOrDefault(i => Eq(i.Text, text)) ?? list.FirstOrDefault(i => Eq(i.Name, text)) ?? list.FirstOrDefault(i => Eq(i.Label, text))
				?? list.FirstOrDefault(i => Has(i.Text, text)) ?? list.FirstOrDefault(i => Has(i.Label, text));
		}

		static IEnumerable<Item> Inputs() => Walk().Where(i => i.Element is Picker || i.Element is DatePicker || i.Element is TimePicker || i.Element is Switch || i.Element is CheckBox);

		static string Tap(string text)
		{
			var item = Find(Walk().Where(i => i.Tap != null), text);
			if (item == null) return "nothing to tap: " + text;
			item.Tap();
			return null;
		}

		static string TypeInto(string text, string field)
		{
			var item = Find(Walk().Where(i => i.Element is Entry || i.Element is Editor || i.Element is SearchBar), field);
			if (item == null) return "no field: " + field;
			var view = (VisualElement)item.Element;
			Focus(view, true);
			if (view is InputView input) input.Text = text;
			if (view is SearchBar bar) { bar.Text = text; bar.OnSearchButtonPressed(); }
			Focus(view, false);
			return null;
		}

		/// <summary>As the picker's dialog on Android: the picker has the focus while it is open, and loses it once the choice is made.</summary>
		static string Pick(string option, string name)
		{
			var view = Find(Inputs(), name).Element;
			switch (view)
			{
				case Picker p:
					var index = p.Items.ToList().FindIndex(i => Eq(i, option));
					if (index < 0) index = p.Items.ToList().FindIndex(i => Has(i, option));
					if (index < 0) return "no option '" + option + "' in " + name + " (" + string.Join(" | ", p.Items) + ")";
					Focus(p, true);
					p.SelectedIndex = index;
					Focus(p, false);
					return null;
				case DatePicker d when DateTime.TryParse(option, CultureInfo.InvariantCulture, DateTimeStyles.None, out var date): Focus(d, true); d.Date = date; Focus(d, false); return null;
				case TimePicker t when TimeSpan.TryParse(option, CultureInfo.InvariantCulture, out var time): Focus(t, true); t.Time = time; Focus(t, false); return null;
				default: return "cannot pick '" + option + "' in " + name;
			}
		}

		static void Focus(VisualElement v, bool focused) => v.SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, focused);

		/// <summary>Hands a file to the camera, gallery or file chooser that waits first.</summary>
		static string PickFile(string file)
		{
			var path = Path.GetFullPath(file);
			if (!File.Exists(path)) return "no such file: " + path;
			Action<string> done = null;
			lock (fileWaits)
				if (fileWaits.Count > 0) { done = fileWaits[0].Done; fileWaits.RemoveAt(0); }
			if (done != null) { done(path); return null; }
			var media = ((Plugin.Media.MediaImplementation)Plugin.Media.CrossMedia.Current).Pending.FirstOrDefault();
			if (media != null) { media.Complete(path); return null; }
			return Xamarin.Essentials.Headless.CompletePick(path) ? null : "nothing is waiting for a file";
		}

		static string Toggle(string name)
		{
			switch (Find(Inputs().Where(i => i.Element is Switch || i.Element is CheckBox), name)?.Element)
			{
				case Switch s: s.IsToggled = !s.IsToggled; return null;
				case CheckBox c: c.IsChecked = !c.IsChecked; return null;
				default: return "no switch: " + name;
			}
		}

		/// <summary>Answers the dialog on top: a Forms alert, action sheet or prompt, else an Acr dialog.</summary>
		static string Answer(string answer)
		{
			object dialog;
			lock (dialogs) dialog = dialogs.LastOrDefault();
			if (dialog == null)
			{
				var d = ((HeadlessUserDialogs)UserDialogs.Instance).Pending.LastOrDefault();
				if (d == null) return "no dialog to answer";
				if (Eq(answer, "cancel") || Eq(answer, d.CancelText)) return d.Complete(false) ? null : "this dialog cannot be cancelled";
				d.Complete(true, Eq(answer, "ok") || Eq(answer, d.OkText) ? "" : answer);
				return null;
			}
			switch (dialog)
			{
				case AlertArguments a:
					if (Eq(answer, a.Accept) || (a.Accept != null && Eq(answer, "ok"))) a.SetResult(true);
					else if (Eq(answer, a.Cancel) || Eq(answer, "cancel") || Eq(answer, "ok")) a.SetResult(false);
					else return "answer " + Join(" or ", a.Accept, a.Cancel);
					break;
				case ActionSheetArguments s:
					var buttons = (s.Buttons ?? Enumerable.Empty<string>()).Append(s.Destruction).Append(s.Cancel).Where(b => b != null).ToList();
					var chosen = Eq(answer, "cancel") ? s.Cancel : buttons.FirstOrDefault(b => Eq(b, answer)) ?? buttons.FirstOrDefault(b => Has(b, answer));
					if (chosen == null && !Eq(answer, "cancel")) return "answer one of: " + string.Join(" | ", buttons);
					s.SetResult(chosen);
					break;
				case PromptArguments p:
					p.SetResult(Eq(answer, "cancel") || Eq(answer, p.Cancel) ? null : Eq(answer, "ok") || Eq(answer, p.Accept) ? p.InitialValue ?? "" : answer);
					break;
			}
			lock (dialogs) dialogs.Remove(dialog);
			return null;
		}

		/// <summary>The Android back button: dismisses a dialog, else goes to the top popup, else to the page on top (modal pop, navigation pop); at the root the app goes to the background.</summary>
		static string Back()
		{
			lock (dialogs)
				if (dialogs.LastOrDefault() is object dialog) return Answer("cancel");
			var acr = ((HeadlessUserDialogs)UserDialogs.Instance).Pending.LastOrDefault();
			if (acr != null) { acr.Complete(false); return null; }
			var popups = PopupNavigation.Instance.PopupStack;
			if (popups.Count > 0)
			{
				var top = popups[popups.Count - 1];
				if (!top.SendBackButtonPressed()) PopupNavigation.Instance.RemovePageAsync(top);
				return null;
			}
			var root = App.NavigationProxy.ModalStack.LastOrDefault() ?? App.MainPage;
			var path = new List<Page>();
			Shown(root, path);
			if (path.FirstOrDefault(p => (p is FlyoutPage || p is MasterDetailPage) && IsPresented(p)) is Page flyout) { SetPresented(flyout, false); return null; }
			Droid.Back();
			return null;
		}

		static void Resume()
		{
			if (!sleeping && Droid.Top != null) return;
			sleeping = false;
			Droid.Resume();
		}

		/// <summary>A link opened from outside the app, as Android hands it to the activity whose intent filter takes it.</summary>
		internal static string Link(string url)
		{
			if (!Uri.TryCreate(url, UriKind.Absolute, out _)) return "not a link: " + url;
			sleeping = false;
			Droid.View(url);
			return null;
		}

		/// <summary>A link tapped inside the web page on screen: the web view announces the navigation (the page may take it over) and, unless cancelled, loads it.</summary>
		static string WebLink(string url)
		{
			var web = Walk().Select(i => i.Element).OfType<WebView>().FirstOrDefault();
			if (web == null) return "no web page on screen";
			var args = new WebNavigatingEventArgs(WebNavigationEvent.NewPage, new UrlWebViewSource { Url = url }, url);
			((IWebViewController)web).SendNavigating(args);
			if (args.Cancel) return null;
			web.Source = url;
			((IWebViewController)web).SendNavigated(new WebNavigatedEventArgs(WebNavigationEvent.NewPage, web.Source, url, WebNavigationResult.Success));
			return null;
		}

		/// <summary>A push message, as Firebase hands its data to the head's messaging service.</summary>
		static string Push(string json)
		{
			if (!ParsePush(json, out var data, out var error)) return error;
			Droid.Push(data);
			return null;
		}

		static bool ParsePush(string json, out IDictionary<string, string> data, out string error)
		{
			data = null;
			error = null;
			try { data = JObject.Parse(json).Properties().ToDictionary(p => p.Name, p => p.Value.Type == JTokenType.String ? (string)p.Value : p.Value.ToString(Newtonsoft.Json.Formatting.None)); }
			catch (Exception e) { error = "not a JSON object: " + e.Message; }
			return data != null;
		}

		/// <summary>A swipe to the bottom of the first scroll view on screen, where pages load their next part.</summary>
		static string Scroll()
		{
			static IEnumerable<Element> All(Element e) => new[] { e }.Concat(((IElementController)e).LogicalChildren.SelectMany(All));
			var sv = All(TopPage()).OfType<ScrollView>().FirstOrDefault();
			if (sv == null) return "nothing to scroll";
			((IScrollViewController)sv).SetScrolledPosition(0, Math.Max(sv.ContentSize.Height - sv.Height, sv.ScrollY + 1));
			return null;
		}

		/// <summary>The phone gets a position fix (GPS on): "LAT,LNG".</summary>
		static string Locate(string arg)
		{
			var parts = arg.Split(',');
			if (parts.Length != 2 || !double.TryParse(parts[0], NumberStyles.Float, CultureInfo.InvariantCulture, out var lat)
				|| !double.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out var lng))
				return "usage: locate LAT,LNG";
			((HostLocation)DependencyService.Get<global::Prometheus.IMyLocation>()).Locate(lat, lng);
			return null;
		}

		static string Scan(string text)
		{
			var scanner = Walk().Select(i => i.Element).OfType<ZXingScannerView>().FirstOrDefault(z => z.IsScanning);
			if (scanner == null) return "no scanner on screen";
			return scanner.RaiseScanResult(text) ? null : "the scanner did not take it";
		}
	}
}

// The phone's screen as text: the page on top, its toolbar, what its views show, and what waits for the user.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;
using Acr.UserDialogs;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using ZXing.Net.Mobile.Forms;

namespace Host
{
	public static partial class HostApp
	{
		/// <summary>One thing on screen: its line (null when it only stands inside a row), its text, and what the user can do with it.</summary>
		sealed class Item
		{
			public string Line, Text, Label, Name;
			public Element Element;
			public Action Tap;
		}

		static readonly ConditionalWeakTable<ItemsView, Dictionary<object, View>> rowViews = new ConditionalWeakTable<ItemsView, Dictionary<object, View>>();
		static readonly MethodInfo cellTapped = typeof(Cell).GetMethod("OnTapped", BindingFlags.Instance | BindingFlags.NonPublic);

		/// <summary>The screen as it is now (on the main thread).</summary>
		public static string Screen() => Loop.Invoke(() => Render(false));

		static Page TopPage()
		{
			var popups = PopupNavigation.Instance.PopupStack;
			if (popups.Count > 0) return popups[popups.Count - 1];
			return App == null ? null : Shown(App.NavigationProxy.ModalStack.LastOrDefault() ?? App.MainPage, null);
		}

		/// <summary>The page shown inside containers; the pages on the way collect in path.</summary>
		static Page Shown(Page page, List<Page> path)
		{
			path?.Add(page);
			if (page is FlyoutPage f) return f.IsPresented ? Shown(f.Flyout, path) : Shown(f.Detail, path);
			if (page is MasterDetailPage m) return m.IsPresented ? Shown(m.Master, path) : Shown(m.Detail, path);
			if (page is IPageContainer<Page> c && c.CurrentPage != null) return Shown(c.CurrentPage, path);
			return page;
		}

		static List<Item> Walk()
		{
			var items = new List<Item>();
			var page = TopPage();
			if (page == null) return items;
			if (!(page is Rg.Plugins.Popup.Pages.PopupPage))
			{
				var path = new List<Page>();
				Shown(App.NavigationProxy.ModalStack.LastOrDefault() ?? App.MainPage, path);
				var flyout = path.FirstOrDefault(p => p is FlyoutPage || p is MasterDetailPage);
				if (flyout != null && !IsPresented(flyout)) items.Add(new Item { Line = "toolbar: menu", Text = "menu", Tap = () => SetPresented(flyout, true) });
				foreach (var t in path.SelectMany(p => p.ToolbarItems))
					items.Add(new Item { Line = "toolbar: " + Clean(t.Text ?? ImageName(t.IconImageSource)), Text = Clean(t.Text ?? ImageName(t.IconImageSource)), Element = t, Tap = ((IMenuItemController)t).Activate });
			}
			new Walker(items).Walk(page, false);
			return items;
		}

		static bool IsPresented(Page p) => p is FlyoutPage f ? f.IsPresented : ((MasterDetailPage)p).IsPresented;
		static void SetPresented(Page p, bool value) { if (p is FlyoutPage f) f.IsPresented = value; else ((MasterDetailPage)p).IsPresented = value; }

		static string Render(bool takeEvents)
		{
			var sb = new StringBuilder();
			var page = TopPage();
			if (page == null) return "(no page)\n";
			sb.Append("== ").Append(Clean(page.Title)).Append(" (").Append(page is Rg.Plugins.Popup.Pages.PopupPage ? "popup " : "").Append(page.GetType().Namespace?.Split('.').Last() + "." + page.GetType().Name).Append(")\n");
			try
			{
				foreach (var i in Walk()) if (i.Line != null) sb.Append(i.Line).Append('\n');
			}
			catch (Exception e) { var x = e.InnerException ?? e; sb.Append("(screen not readable: ").Append(x.GetType().Name).Append(": ").Append(x.Message).Append(" at ").Append(x.StackTrace).Append(")\n"); }
			lock (dialogs)
				foreach (var d in dialogs) sb.Append(Describe(d)).Append('\n');
			var acr = (HeadlessUserDialogs)UserDialogs.Instance;
			foreach (var d in acr.Pending) sb.Append("dialog: ").Append(Join(" | ", d.Title, d.Message, d.Placeholder)).Append(" [").Append(Join(" / ", d.OkText, d.CancelText)).Append("]\n");
			if (acr.IsLoading) sb.Append("loading: ").Append(acr.LoadingTitle).Append('\n');
			if (acr.CurrentProgress?.IsShowing == true) sb.Append("progress: ").Append(acr.CurrentProgress.Title).Append(' ').Append(acr.CurrentProgress.PercentComplete).Append("%\n");
			foreach (var w in FileWaits()) sb.Append("waiting for a file: ").Append(w).Append('\n');
			if (Badge.Count != 0) sb.Append("badge: ").Append(Badge.Count).Append('\n');
			lock (events)
			{
				while (Xamarin.Essentials.Headless.Requests.TryDequeue(out var r)) events.Add(r);
				foreach (var e in events) sb.Append("» ").Append(e).Append('\n');
				if (takeEvents) events.Clear();
			}
			return sb.ToString();
		}

		static string Describe(object dialog) => dialog switch
		{
			AlertArguments a => "alert: " + Join(" | ", a.Title, a.Message) + " [" + Join(" / ", a.Accept, a.Cancel) + "]",
			ActionSheetArguments s => "sheet: " + Clean(s.Title) + " [" + Join(" | ", (s.Buttons ?? Enumerable.Empty<string>()).Append(s.Destruction).ToArray()) + "]" + (s.Cancel == null ? "" : " cancel: " + s.Cancel),
			PromptArguments p => "prompt: " + Join(" | ", p.Title, p.Message, p.Placeholder) + " [" + Join(" / ", p.Accept, p.Cancel) + "]",
			_ => dialog.ToString()
		};

		static IEnumerable<string> FileWaits()
		{
			lock (fileWaits) foreach (var w in fileWaits) yield return w.What;
			foreach (var r in ((Plugin.Media.MediaImplementation)Plugin.Media.CrossMedia.Current).Pending) yield return r.Kind.ToString();
			if (Xamarin.Essentials.Headless.IsPicking) yield return "file";
		}

		static string Join(string sep, params string[] parts) => string.Join(sep, parts.Select(Clean).Where(p => p.Length > 0));

		static string Clean(string s)
		{
			s = Regex.Replace(Regex.Replace(s ?? "", @"\p{Co}", ""), @"\s+", " ").Trim();
			return s.Length > 300 ? s.Substring(0, 300) + "…" : s;
		}

		static string ImageName(ImageSource s) => s is FileImageSource f ? f.File : s is UriImageSource u ? u.Uri?.ToString() : null;

		/// <summary>The text a list item shows when it has no cell: its own ToString, else its Text, Title or Name.</summary>
		static string ItemText(object item)
		{
			if (item == null) return "";
			var type = item.GetType();
			// When the item's type does not override ToString, its Text, Title or Name property is
			// used instead, where a CollectionView with no template on Android shows ToString as
			// it is, that is, the type's full name.
			if (type.GetMethod("ToString", Type.EmptyTypes)?.DeclaringType != typeof(object)) return Clean(item.ToString());
			foreach (var name in new[] { "Text", "Title", "Name" })
				if (type.GetProperty(name)?.GetValue(item) is object v) return Clean(v.ToString());
			return "";
		}

		sealed class Walker
		{
			readonly List<Item> items;
			string lastLabel;
			public Walker(List<Item> items) { this.items = items; }

			void Add(bool quiet, string kind, string text, Element e, Action tap, string line = null)
			{
				items.Add(new Item { Line = quiet ? null : line ?? kind + ": " + text, Text = text, Element = e, Tap = tap, Label = lastLabel, Name = e?.StyleId });
			}

			public void Walk(Element e, bool quiet)
			{
				if (e is VisualElement v && (!v.IsVisible || v.Opacity <= 0)) return;
				switch (e)
				{
					case Label l:
						var text = Clean(l.Text ?? l.FormattedText?.ToString());
						var tap = TapOf(l);
						// an icon (a glyph of an icon font) is shown by its name
						if (text.Length == 0 && tap != null && (l.Text ?? "").Length > 0) text = l.StyleId ?? "icon";
						if (text.Length == 0) return;
						Add(quiet, tap == null ? "label" : "link", text, l, tap);
						lastLabel = text;
						return;
					case Button b:
						// a button that shows only an icon (an image, or a glyph of an icon font) is shown by the image's or its own name
						var bt = Clean(b.Text);
						if (bt.Length == 0) bt = Clean(ImageName(b.ImageSource) ?? b.StyleId);
						Add(quiet, "button", bt, b, b.IsEnabled ? b.SendClicked : (Action)null, "button: " + bt + (b.IsEnabled ? "" : " (disabled)"));
						return;
					case ImageButton ib:
						Add(quiet, "button", Clean(ImageName(ib.Source) ?? ib.StyleId), ib, ib.IsEnabled ? ib.SendClicked : (Action)null);
						return;
					// a barcode is shown by the value its modules encode
					case ZXingBarcodeImageView bc:
						if (bc.Matrix != null) Add(quiet, "qr", Clean(bc.BarcodeValue), bc, TapOf(bc));
						return;
					case Image img:
						var it = TapOf(img);
						if (it != null) Add(quiet, "link", Clean(ImageName(img.Source) ?? img.StyleId ?? "image"), img, it);
						return;
					// A set password is always written as three dots, whatever its length, where
					// an Android password field shows one dot for each character typed.
					case Entry en: Input(quiet, "entry", en, en.Placeholder, en.IsPassword && !string.IsNullOrEmpty(en.Text) ? "•••" : en.Text); return;
					case Editor ed: Input(quiet, "editor", ed, ed.Placeholder, ed.Text); return;
					case SearchBar sb: Input(quiet, "search", sb, sb.Placeholder, sb.Text); return;
					case Picker pk: Input(quiet, "picker", pk, pk.Title, pk.SelectedIndex >= 0 && pk.SelectedIndex < pk.Items.Count ? pk.Items[pk.SelectedIndex] : ""); return;
					// The date is always written as yyyy-MM-dd and the picker's Format is ignored,
					// while on the phone Format sets the shown text and defaults to "d", the
					// culture's short date.
					case DatePicker dp: Input(quiet, "date", dp, lastLabel, dp.Date.ToString("yyyy-MM-dd")); return;
					// The time is always written as hh:mm and the picker's Format is ignored,
					// while on the phone Format sets the shown text and defaults to "t", the
					// culture's short time.
					case TimePicker tp: Input(quiet, "time", tp, lastLabel, tp.Time.ToString(@"hh\:mm")); return;
					case Switch sw: Input(quiet, "switch", sw, lastLabel, sw.IsToggled ? "on" : "off"); return;
					case CheckBox cb: Input(quiet, "checkbox", cb, lastLabel, cb.IsChecked ? "on" : "off"); return;
					case WebView wv: Add(quiet, "web", (wv.Source as UrlWebViewSource)?.Url ?? "(html)", wv, null); return;
					case ZXingScannerView zx: if (zx.IsScanning) Add(quiet, "scanner", "", zx, null, "scanner"); return;
					case ListView lv: Rows(lv, quiet); return;
					case TableView tv: Rows(tv, quiet); return;
					case ItemsView iv: Rows(iv, quiet); return;
				}
				foreach (var child in ((IElementController)e).LogicalChildren.ToList()) Walk(child, quiet);
			}

			void Input(bool quiet, string kind, View view, string title, string value)
			{
				var t = Clean(title);
				Add(quiet, kind, t, view, null, kind + (t.Length > 0 ? " \"" + t + "\"" : "") + " = " + Clean(value));
			}

			/// <summary>A tap on a view reaches the nearest tap recognizer on it or around it.</summary>
			static Action TapOf(View view)
			{
				for (Element e = view; e != null && !(e is Page) && !(e is Cell); e = e.Parent)
					if (e is View v && v.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault() is TapGestureRecognizer t)
						return () => t.SendTapped(v);
				return null;
			}

			/// <summary>A row: the texts its views show (their taps stay reachable), else the item's own text.</summary>
			void Row(bool quiet, View view, string own, object item, Element e, Action tap)
			{
				var at = items.Count;
				if (view != null) Walk(view, true);
				var text = Clean(string.Join(" | ", items.Skip(at).Select(i => i.Text).Where(t => !string.IsNullOrEmpty(t))));
				if (text.Length == 0) text = Clean(own);
				if (text.Length == 0) text = ItemText(item);
				// a row that only shows a button: the touch lands on the button
				if (items.Skip(at).Where(i => i.Tap != null).ToList() is var taps && taps.Count == 1 && taps[0].Element is Button && Clean(taps[0].Text) == text) tap = taps[0].Tap;
				items.Insert(at, new Item { Line = quiet ? null : "row: " + text, Text = text, Element = e, Tap = tap });
			}

			void CellRow(bool quiet, Cell cell, object item, Action tap)
			{
				var own = cell switch
				{
					TextCell t => Join(" | ", t.Text, t.Detail),
					SwitchCell s => Join(" | ", s.Text, s.On ? "on" : "off"),
					EntryCell en => Join(" | ", en.Label, en.Text),
					_ => null
				};
				var at = items.Count;
				Row(quiet, (cell as ViewCell)?.View, own, item, cell, tap);
				// the row's context actions (a long press on the phone), e.g. "Delete Title"
				foreach (var mi in cell.ContextActions)
				{
					var t = Join(" ", mi.Text, items[at].Text);
					items.Add(new Item { Line = quiet ? null : "action: " + t, Text = t, Element = mi, Tap = ((IMenuItemController)mi).Activate });
				}
			}

			void Rows(ListView lv, bool quiet)
			{
				if (lv.Header is View header) Walk(header, quiet);
				var rows = lv.TemplatedItems;
				if (lv.IsGroupingEnabled)
					for (var g = 0; g < rows.Count; g++)
					{
						var group = ((ITemplatedItemsList<Cell>)rows).GetGroup(g);
						var head = Clean(group.HeaderContent is TextCell tc ? tc.Text : ItemText(group.BindingContext));
						if (head.Length > 0 && !quiet) items.Add(new Item { Line = "group: " + head, Text = head });
						for (var i = 0; i < group.Count; i++)
						{
							int gi = g, ii = i;
							var cell = group[i];
							CellRow(quiet, cell, cell.BindingContext, () => lv.NotifyRowTapped(gi, ii, cell));
						}
					}
				else
					for (var i = 0; i < rows.Count; i++)
					{
						int ii = i;
						var cell = rows[i];
						CellRow(quiet, cell, cell.BindingContext, () => lv.NotifyRowTapped(ii, cell));
					}
				if (lv.Footer is View footer) Walk(footer, quiet);
			}

			void Rows(TableView tv, bool quiet)
			{
				foreach (var section in tv.Root ?? new TableRoot())
				{
					if (!string.IsNullOrWhiteSpace(section.Title) && !quiet) items.Add(new Item { Line = "group: " + Clean(section.Title), Text = Clean(section.Title) });
					foreach (var cell in section) CellRow(quiet, cell, cell.BindingContext, () => cellTapped.Invoke(cell, null));
				}
			}

			/// <summary>CollectionView/CarouselView rows: each item's view made from the template once, as the platform's view holder does.</summary>
			void Rows(ItemsView iv, bool quiet)
			{
				if (iv.ItemsSource == null) return;
				var views = rowViews.GetOrCreateValue(iv);
				foreach (var item in iv.ItemsSource.Cast<object>().ToList())
				{
					if (item != null && iv.ItemTemplate != null && !views.ContainsKey(item))
					{
						var template = iv.ItemTemplate is DataTemplateSelector s ? s.SelectTemplate(item, iv) : iv.ItemTemplate;
						var content = template.CreateContent();
						var view = content as View ?? (content as ViewCell)?.View;
						if (view != null) { view.BindingContext = item; iv.AddLogicalChild(view); }
						views[item] = view;
					}
					Action tap = null;
					if (iv is SelectableItemsView sel && sel.SelectionMode == SelectionMode.Single) tap = () => sel.SelectedItem = item;
					else if (iv is SelectableItemsView multi && multi.SelectionMode == SelectionMode.Multiple) tap = () => { if (!multi.SelectedItems.Remove(item)) multi.SelectedItems.Add(item); };
					Row(quiet, item == null ? null : views.GetValueOrDefault(item), null, item, iv, tap);
				}
			}
		}
	}
}

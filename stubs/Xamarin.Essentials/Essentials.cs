// Stand-in of Xamarin.Essentials (1.8.1) for the headless host: the calls the app makes, done on this machine.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
	/// <summary>What the host reads: requests the app made to the phone, and the file picker waiting for a file.</summary>
	public static class Headless
	{
		public static readonly ConcurrentQueue<string> Requests = new ConcurrentQueue<string>();
		public static string CacheDirectory = Path.Combine(Path.GetTempPath(), "essentials-cache");
		static TaskCompletionSource<string> pick;

		public static bool IsPicking => pick != null && !pick.Task.IsCompleted;

		/// <summary>Answers the file picker with a path, or null for cancel.</summary>
		public static bool CompletePick(string path) => Interlocked.Exchange(ref pick, null)?.TrySetResult(path) ?? false;

		internal static Task<string> Pick() { var p = new TaskCompletionSource<string>(); Interlocked.Exchange(ref pick, p)?.TrySetResult(null); return p.Task; }

		internal static Task Record(string request) { Requests.Enqueue(request); return Task.CompletedTask; }
	}

	public enum BrowserLaunchMode { SystemPreferred, External }

	public static class Browser
	{
		/// <summary>
		/// Nothing opens here: unlike Essentials, the address is only queued in Headless.Requests,
		/// and the next overload's launch mode is ignored.
		/// </summary>
		public static Task OpenAsync(string uri) => Headless.Record("browser " + uri);
		public static Task OpenAsync(string uri, BrowserLaunchMode launchMode) => Headless.Record("browser " + uri);
	}

	public static class Launcher
	{
		public static Task OpenAsync(string uri) => Headless.Record("open " + uri);
	}

	public static class PhoneDialer
	{
		public static void Open(string number) => Headless.Record("dial " + number);
	}

	public class EmailMessage
	{
		public string Subject { get; set; }
		public string Body { get; set; }
		public List<string> To { get; set; } = new List<string>();
	}

	public static class Email
	{
		public static Task ComposeAsync(EmailMessage message) => Headless.Record("email " + string.Join(",", message?.To ?? new List<string>()) + (string.IsNullOrEmpty(message?.Subject) ? "" : ": " + message.Subject));
	}

	public class SmsMessage
	{
		public SmsMessage(string body, IEnumerable<string> recipients) { Body = body; Recipients = new List<string>(recipients ?? new string[0]); }
		public string Body { get; set; }
		public List<string> Recipients { get; set; }
	}

	public static class Sms
	{
		public static Task ComposeAsync(SmsMessage message) => Headless.Record("sms " + string.Join(",", message.Recipients) + (string.IsNullOrEmpty(message.Body) ? "" : ": " + message.Body));
	}

	public class ShareRequestBase
	{
		public string Title { get; set; }
		public System.Drawing.Rectangle PresentationSourceBounds { get; set; }
	}

	public class ShareTextRequest : ShareRequestBase
	{
		public string Text { get; set; }
		public string Uri { get; set; }
	}

	public class FileBase
	{
		public FileBase(string fullPath) { FullPath = fullPath; FileName = Path.GetFileName(fullPath); }
		public string FullPath { get; }
		public string FileName { get; set; }
		public Task<Stream> OpenReadAsync() => Task.FromResult<Stream>(File.OpenRead(FullPath));
	}

	public class ShareFile : FileBase
	{
		public ShareFile(string fullPath) : base(fullPath) { }
	}

	public class ShareFileRequest : ShareRequestBase
	{
		public ShareFile File { get; set; }
	}

	public static class Share
	{
		public static Task RequestAsync(ShareTextRequest request) => Headless.Record("share " + string.Join(" ", new[] { request.Title, request.Text, request.Uri }).Trim());
		/// <summary>The share sheet shows the file and, for a text file such as a contact card, its lines.</summary>
		public static Task RequestAsync(ShareFileRequest request)
		{
			Headless.Record("share file " + request.File?.FullPath);
			if (request.File != null && File.Exists(request.File.FullPath) && request.File.FullPath.EndsWith(".vcf"))
				foreach (var line in File.ReadAllLines(request.File.FullPath)) Headless.Record("  " + line);
			return Task.CompletedTask;
		}
	}

	public class FileResult : FileBase
	{
		public FileResult(string fullPath) : base(fullPath) { }
	}

	public class PickOptions { }

	public static class FilePicker
	{
		public static async Task<FileResult> PickAsync(PickOptions options = null)
		{
			// Unlike Essentials, which shows the system picker, this waits until the host answers
			// through Headless.CompletePick. A later pick answers an earlier pending one with
			// null, a cancel.
			var path = await Headless.Pick();
			return path == null ? null : new FileResult(path);
		}
	}

	public static class FileSystem
	{
		public static string CacheDirectory { get { Directory.CreateDirectory(Headless.CacheDirectory); return Headless.CacheDirectory; } }
	}

	public enum NetworkAccess { Unknown, None, Local, ConstrainedInternet, Internet }

	public static class Connectivity
	{
		/// <summary>
		/// Always Internet here, whatever the machine's network; Essentials reports the device's
		/// actual connection.
		/// </summary>
		public static NetworkAccess NetworkAccess => NetworkAccess.Internet;
	}

	public readonly struct DisplayInfo
	{
		public DisplayInfo(double width, double height, double density) { Width = width; Height = height; Density = density; }
		public double Width { get; }
		public double Height { get; }
		public double Density { get; }
	}

	public static class DeviceDisplay
	{
		/// <summary>
		/// A fixed 1080 by 1920 display at density 3, where Essentials reports the device's own
		/// screen.
		/// </summary>
		public static DisplayInfo MainDisplayInfo => new DisplayInfo(1080, 1920, 3);
	}
}

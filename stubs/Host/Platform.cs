// Stand-in of Xamarin.Forms' Android platform for a headless run: a main-thread loop, timers,
// device facts and system resources. Nothing is drawn; pages stay plain objects.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Host
{
	/// <summary>The app's main thread: one thread that runs what is posted to it, in order.</summary>
	public sealed class MainLoop
	{
		readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
		readonly Thread thread;
		public Action<Exception> OnError = e => Console.Error.WriteLine(e);

		public MainLoop()
		{
			thread = new Thread(Run) { IsBackground = true, Name = "main" };
			thread.Start();
		}

		public bool IsMainThread => Thread.CurrentThread == thread;

		public void Post(Action a) => queue.Add(a);

		/// <summary>Runs f on the main thread and waits for it.</summary>
		public T Invoke<T>(Func<T> f)
		{
			if (IsMainThread) return f();
			var done = new TaskCompletionSource<T>();
			Post(() => { try { done.SetResult(f()); } catch (Exception e) { done.SetException(e); } });
			return done.Task.GetAwaiter().GetResult();
		}

		public void Invoke(Action a) => Invoke(() => { a(); return 0; });

		/// <summary>Waits until everything posted so far has run.</summary>
		public void Drain() => Invoke(() => { });

		void Run()
		{
			SynchronizationContext.SetSynchronizationContext(new LoopContext(this));
			foreach (var a in queue.GetConsumingEnumerable())
			{
				try { a(); } catch (Exception e) { OnError(e); }
			}
		}

		sealed class LoopContext : SynchronizationContext
		{
			readonly MainLoop loop;
			public LoopContext(MainLoop loop) { this.loop = loop; }
			public override void Post(SendOrPostCallback d, object state) => loop.Post(() => d(state));
			public override void Send(SendOrPostCallback d, object state) => loop.Invoke(() => d(state));
			public override SynchronizationContext CreateCopy() => this;
		}
	}

	/// <summary>Isolated storage as Android gives it to an app: files under a folder of its own.</summary>
	sealed class FolderStore : IIsolatedStorageFile
	{
		readonly string root;
		public FolderStore(string root) { this.root = root; Directory.CreateDirectory(root); }
		string Full(string path) => Path.Combine(root, path.TrimStart('/', '\\'));
		public Task CreateDirectoryAsync(string path) { Directory.CreateDirectory(Full(path)); return Task.CompletedTask; }
		public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(Full(path)));
		public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(Full(path)));
		public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(Full(path))));
		public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => Task.FromResult<Stream>(new FileStream(Full(path), mode, access));
		public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share) => Task.FromResult<Stream>(new FileStream(Full(path), mode, access, share));
	}

	public sealed class HostPlatformServices : IPlatformServices
	{
		readonly MainLoop loop;
		public HostPlatformServices(MainLoop loop) { this.loop = loop; }

		/// <summary>Addresses the app asked the phone to open (browser, dialer, mail).</summary>

		public bool IsInvokeRequired => !loop.IsMainThread;
		public OSAppTheme RequestedTheme => OSAppTheme.Light;
		public string RuntimePlatform => Device.Android;

		public void BeginInvokeOnMainThread(Action action) => loop.Post(action);
		public Ticker CreateTicker() => new HostTicker(loop);
		public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

		public string GetHash(string input) => GetMD5Hash(input);

		public string GetMD5Hash(string input)
		{
			var sb = new StringBuilder();
			foreach (var b in MD5.HashData(Encoding.UTF8.GetBytes(input))) sb.Append(b.ToString("x2"));
			return sb.ToString();
		}

		public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => size switch
		{
			NamedSize.Micro => 10, NamedSize.Small => 14, NamedSize.Medium => 17, NamedSize.Large => 22,
			NamedSize.Title => 24, NamedSize.Subtitle => 16, NamedSize.Header => 14, NamedSize.Caption => 12, _ => 14
		};

		public Color GetNamedColor(string name) => Color.Default;

		public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
		{
			using var client = new HttpClient();
			var response = await client.GetAsync(uri, cancellationToken);
			response.EnsureSuccessStatusCode();
			return await response.Content.ReadAsStreamAsync(cancellationToken);
		}

		/// <summary>The app's own storage (Forms caches downloaded images there): a folder in the phone's data folder.</summary>
		public IIsolatedStorageFile GetUserStoreForApplication() => new FolderStore(Path.Combine(HostApp.DataFolder, "store"));

		/// <summary>As Xamarin.Forms' Android platform: a VIEW intent, which the app's own filters take back or another app opens.</summary>
		public void OpenUriAction(Uri uri) => loop.Post(() => Droid.View(uri.OriginalString));

		/// <summary>Timers started in the last moments whose first tick is still to come (the app is not quiet until they have ticked: the server's popups show on one).</summary>
		public int FirstTicksDue;

		public void StartTimer(TimeSpan interval, Func<bool> callback)
		{
			Timer timer = null;
			var first = interval <= TimeSpan.FromSeconds(3);
			if (first) Interlocked.Increment(ref FirstTicksDue);
			timer = new Timer(_ => loop.Post(() =>
			{
				if (first) { first = false; Interlocked.Decrement(ref FirstTicksDue); }
				if (callback()) timer.Change(interval, Timeout.InfiniteTimeSpan);
				else timer.Dispose();
			}), null, interval, Timeout.InfiniteTimeSpan);
		}

		public void QuitApplication() { }

		public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
			=> new SizeRequest(new Size(Math.Min(widthConstraint, 360), Math.Min(heightConstraint, 40)));
	}

	sealed class HostTicker : Ticker
	{
		readonly MainLoop loop;
		Timer timer;
		public HostTicker(MainLoop loop) { this.loop = loop; }
		protected override void EnableTimer() => timer = new Timer(_ => loop.Post(() => SendSignals()), null, 0, 16);
		protected override void DisableTimer() { timer?.Dispose(); timer = null; }
	}

	sealed class HostDeviceInfo : DeviceInfo
	{
		public override Size PixelScreenSize => new Size(1080, 1920);
		public override Size ScaledScreenSize => new Size(360, 640);
		public override double ScalingFactor => 3;
	}

	sealed class HostSystemResources : ISystemResourcesProvider
	{
		public IResourceDictionary GetSystemResources() => new ResourceDictionary();
	}
}

// Stand-in of Mono.Android (the Android platform binding, not served here): Android.Media, only the members the head calls. The player decodes nothing: a started source plays for Phone.PlaySeconds, shown on the phone's screen, then ends.
using System;

namespace Android.Media
{
	public class MediaPlayer : Java.Lang.Object
	{
		public interface IOnCompletionListener { void OnCompletion(MediaPlayer mp); }

		string source;
		bool playing;
		int round;
		IOnCompletionListener listener;
		public event EventHandler Completion;
		public bool IsPlaying => playing;

		public void SetDataSource(string path) { source = path; }
		public virtual void SetOnCompletionListener(IOnCompletionListener listener) { this.listener = listener; }
		public virtual void Prepare() { }
		public virtual void Start()
		{
			if (playing) return;
			playing = true;
			var started = ++round;
			Phone.Show("playing: " + source);
			Phone.Post(() =>
			{
				if (started != round) return;
				playing = false;
				Phone.Show("played: " + source);
				Completion?.Invoke(this, EventArgs.Empty);
				listener?.OnCompletion(this);
			}, Phone.PlaySeconds * 1000);
		}
		public virtual void Pause() { playing = false; round++; }
		public virtual void Stop() => Pause();
		public virtual void Reset() { Stop(); source = null; }
		public virtual void Release() => Reset();
	}

	public class ExifInterface : Java.Lang.Object
	{
		public const string TagOrientation = "Orientation";
		readonly string path;
		public ExifInterface(string filename) { path = filename; }
		public int GetAttributeInt(string tag, int defaultValue) => defaultValue;
	}

	public enum Orientation { Undefined = 0, Normal = 1, Rotate180 = 3, Rotate90 = 6, Rotate270 = 8 }
}

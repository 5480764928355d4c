// Stand-in of Mono.Android (the Android platform binding, not served here): Java.Lang, Java.IO, Java.Net, Java.Util and Org.Json, only the members the head calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;

namespace Java.Lang
{
	public class Object : IDisposable
	{
		public IntPtr Handle { get; protected set; }
		public Object() { }
		public Object(IntPtr handle, Android.Runtime.JniHandleOwnership transfer) { Handle = handle; }
		/// <summary>
		/// No Java reference is released here, while on Android Dispose frees the object's JNI
		/// handle.
		/// </summary>
		public void Dispose() { Dispose(true); GC.SuppressFinalize(this); }
		protected virtual void Dispose(bool disposing) { }
	}

	public interface ICharSequence { int Length(); char CharAt(int index); }

	public sealed class String : Object, ICharSequence
	{
		readonly string value;
		public String(string value) { this.value = value ?? ""; }
		public int Length() => value.Length;
		public char CharAt(int index) => value[index];
		public override string ToString() => value;
	}

	public sealed class Long : Object
	{
		readonly long value;
		Long(long value) { this.value = value; }
		public static Long ValueOf(long value) => new Long(value);
		/// <summary>
		/// Text that isn't a number throws the .NET FormatException, not Java's
		/// NumberFormatException.
		/// </summary>
		public static Long ValueOf(string value) => new Long(long.Parse(value));
		public static explicit operator long(Long l) => l.value;
	}

	public class Exception : System.Exception { public Exception(string message = null) : base(message) { } }
	public class RuntimeException : Exception { public RuntimeException(string message = null) : base(message) { } }
}

namespace Java.IO
{
	public class File : Java.Lang.Object
	{
		public File(string path) { Path = path; }
		public File(File parent, string child) { Path = System.IO.Path.Combine(parent.Path, child); }
		public string Path { get; }
		public string AbsolutePath => System.IO.Path.GetFullPath(Path);
		public bool Exists() => System.IO.File.Exists(Path) || Directory.Exists(Path);
		public override string ToString() => Path;
	}
}

namespace Java.Net
{
	public class URL : Java.Lang.Object
	{
		readonly string spec;
		public URL(string spec) { this.spec = spec; }
		public URLConnection OpenConnection() => new HttpURLConnection(spec);
	}

	public class URLConnection : Java.Lang.Object
	{
		protected readonly string url;
		internal URLConnection(string url) { this.url = url; }
		public bool DoInput { get; set; }
		public Stream InputStream { get; protected set; }
		public virtual void Connect() { }
	}

	public class HttpURLConnection : URLConnection
	{
		static readonly HttpClient client = new HttpClient();
		internal HttpURLConnection(string url) : base(url) { }
		/// <summary>
		/// Errors from the request arrive wrapped in an AggregateException from Result, not as a
		/// Java IOException.
		/// </summary>
		public override void Connect() { InputStream = client.GetStreamAsync(url).Result; }
	}
}

namespace Java.Util
{
	public sealed class Locale : Java.Lang.Object
	{
		Locale(string language) { Language = language; }
		public static Locale Default => new Locale(Android.Phone.Language);
		public string Language { get; }
	}
}

namespace Java.Util.Concurrent
{
	public enum TimeUnit { Milliseconds, Seconds }
}

namespace Org.Json
{
	public class JSONException : Java.Lang.Exception { public JSONException(string message) : base(message) { } }

	public class JSONObject : Java.Lang.Object
	{
		readonly Dictionary<string, object> values = new Dictionary<string, object>();
		public JSONObject() { }
		/// <summary>
		/// A null value is stored as an entry here, while Android's put with null removes the name,
		/// so Has stays true and GetString gives null.
		/// </summary>
		public JSONObject Put(string name, object value) { values[name] = value; return this; }
		public bool Has(string name) => values.ContainsKey(name);
		public string GetString(string name) => values.TryGetValue(name, out var v) ? v?.ToString() : throw new JSONException("No value for " + name);
		public JSONObject GetJSONObject(string name) => values.TryGetValue(name, out var v) && v is JSONObject o ? o : throw new JSONException("No object for " + name);
	}
}

// Stand-in of package Microsoft.AppCenter (+ .Analytics, .Crashes; not served here) for the headless host.
using System;
using System.Collections.Generic;

namespace Microsoft.AppCenter
{
    // Headless: nothing is sent; started services keep what they were given, as the SDK drops calls to services not started.
    public static class AppCenter
    {
        static readonly List<Type> _started = new List<Type>();

        public static string AppSecret { get; private set; }

        public static void Start(string appSecret, params Type[] services)
        {
            lock (_started)
            {
                AppSecret = appSecret;
                foreach (var s in services)
                    if (!_started.Contains(s)) _started.Add(s);
            }
        }

        internal static bool IsStarted(Type service) { lock (_started) return _started.Contains(service); }
    }
}

namespace Microsoft.AppCenter.Analytics
{
    public static class Analytics
    {
        static readonly List<KeyValuePair<string, IDictionary<string, string>>> _events = new List<KeyValuePair<string, IDictionary<string, string>>>();

        /// <summary>
        /// Events has no counterpart in the public Analytics class, whose tracked events can't be
        /// read back; here they stay in memory as an array copy made under the lock.
        /// </summary>
        public static IReadOnlyList<KeyValuePair<string, IDictionary<string, string>>> Events { get { lock (_events) return _events.ToArray(); } }

        public static void TrackEvent(string name, IDictionary<string, string> properties = null)
        {
            if (!AppCenter.IsStarted(typeof(Analytics))) return;
            lock (_events) _events.Add(new KeyValuePair<string, IDictionary<string, string>>(name, properties));
        }
    }
}

namespace Microsoft.AppCenter.Crashes
{
    public static class Crashes
    {
        static readonly List<KeyValuePair<Exception, IDictionary<string, string>>> _errors = new List<KeyValuePair<Exception, IDictionary<string, string>>>();

        public static IReadOnlyList<KeyValuePair<Exception, IDictionary<string, string>>> Errors { get { lock (_errors) return _errors.ToArray(); } }

        public static void TrackError(Exception exception, IDictionary<string, string> properties = null)
        {
            if (!AppCenter.IsStarted(typeof(Crashes))) return;
            lock (_errors) _errors.Add(new KeyValuePair<Exception, IDictionary<string, string>>(exception, properties));
        }
    }
}

using Xamarin.Forms;

namespace Valsaria.Utils
{
    /// <summary>
    /// Tagged log lines, written through the application when it implements IDebugger.
    /// </summary>
    public static class Debugger
    {
        public enum Tag
        {
            ViolentError
        }

        public static void Log(string message, Tag tag)
        {
            var line = "[" + tag + "] " + message;
            if (Application.Current is IDebugger debugger)
            {
                debugger.WriteLine(line);
            }
            else
            {
                System.Diagnostics.Debug.WriteLine(line);
            }
        }
    }
}

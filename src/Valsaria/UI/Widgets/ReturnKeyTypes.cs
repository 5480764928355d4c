namespace Valsaria.UI.Widgets
{
    public enum ReturnKeyTypes
    {
        /// <summary>
        /// Default is 0 and Continue, listed last, is 11.
        /// </summary>
        Default,
        Go,
        Google,
        Join,
        Next,
        Route,
        Search,
        Send,
        Yahoo,
        Done,
        EmergencyCall,
        Continue
    }
}

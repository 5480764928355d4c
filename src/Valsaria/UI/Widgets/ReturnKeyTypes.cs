/*
 * Keyboard return key styles. EmergencyCall (10) and EMERGENCY_CALL (13) are distinct members with
 * different values.
 */
namespace Valsaria.UI.Widgets
{
    public enum ReturnKeyTypes
    {
        /// <summary>
        /// Default is 0 and Continue is 11.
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
        Continue,
        Headline,
        EMERGENCY_CALL
    }
}

/*
 * Alert categories. IPopupHelper.AppDisplayAlert uses Undefined when no kind is given.
 */
namespace Valsaria.Utils
{
    public enum AlertKind
    {
        Generic,
        Error,
        Success,
        PushNotification,
        Undefined
    }
}

/*
 * Card networks with long-backed values. Unknown is 0, so a default value reads as Unknown.
 */
namespace Prometheus.Core.Entities
{
    public enum CardNetwork : long
    {
        Unknown = 0,
        Amex,
        DinersClub,
        Discover,
        MasterCard,
        Visa,
        Jcb,
        Laser,
        Maestro,
        UnionPay,
        Solo,
        Switch,
        UKMaestro,
        PayPal,
    }
}

/*
 * A chat page that loads messages and holds IndiceSede and IdAttivita strings.
 */
namespace Prometheus.Core.Entities
{
    public interface IChatPage
    {
        void LoadMessages();

        string IndiceSede { get; set; }
        string IdAttivita { get; set; }
    }
}

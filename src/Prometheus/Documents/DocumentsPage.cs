using Prometheus.Resources;

namespace Prometheus.Documents
{
    /// <summary>
    /// The documents of all the user's project folders, grouped by category.
    /// </summary>
    public class DocumentsPage : ProjectDetailPage
    {
        public DocumentsPage() : base(null)
        {
            Title = Strings.Get("documenti");
        }
    }
}

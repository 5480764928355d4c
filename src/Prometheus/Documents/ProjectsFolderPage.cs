namespace Prometheus.Documents
{
    /// <summary>
    /// Opens the project folder with the given id (menu, /project/ links and access pushes).
    /// </summary>
    public class ProjectsFolderPage : ProjectDetailPage
    {
        public ProjectsFolderPage(string id) : base(id)
        {
        }
    }
}

/*
 * Page state holding an Answer, a Question named Domanda and a TestoLibera string.
 */
namespace Prometheus.Core.Entities
{
    public interface ISurveyAnswerPage
    {
        Answer SelectedAnswer { get; set; }

        Question Domanda { get; set; }

        string TestoLibera { get; set; }
    }
}

using Prometheus.Core.Entities;
using Prometheus.Navigation;
using Prometheus.User;
using Valsaria.UI.Themes;
using Xamarin.Forms;

namespace Prometheus.UtilityPages
{
    /// <summary>
    /// Fields page of a questionnaire met on a dynamic page. The answers go to
    /// api_attivita_questionario.php; once saved, the modal closes and the dynamic page reloads with
    /// the profile the server returned.
    /// </summary>
    public class QuestionarioDetail : IThemedPage
    {
        readonly Form _form;
        readonly DynamicBlockPage _blockPage;

        public bool IsRootPage { get; set; }

        public QuestionarioDetail(Form form, DynamicBlockPage blockPage, bool isRootPage)
        {
            _form = form;
            _blockPage = blockPage;
            IsRootPage = isRootPage;
        }

        public Page GetThemedPage(params object[] args)
        {
            var genericPage = new MissingFieldsPage();
            genericPage.api = "api_attivita_questionario.php";
            genericPage.queryParams["id_questionario"] = _form.id;
            genericPage.IsQuestionario = true;
            genericPage.blockPage = _blockPage;
            genericPage.Title = _form.titolo;
            genericPage.Intestazione = _form.testo;

            genericPage.QuestSavedSuccessfully += (sender, idProfilo) =>
            {
                _blockPage.SetProfilo(idProfilo);
                Device.BeginInvokeOnMainThread(() =>
                {
                    ControllerPage.ResetCustomControllerPage();
                    ControllerPage.CloseModalPage();
                    _blockPage.Refresh();
                });
            };

            return genericPage.GetThemedPage(_form.campi, _form.valori_condizionali_campi);
        }
    }
}

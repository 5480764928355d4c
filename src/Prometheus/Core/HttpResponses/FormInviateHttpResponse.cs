/*
 * Holds forms_inviate in an ObservableCollection so bound lists track changes.
 */
using System.Collections.ObjectModel;
using Prometheus.Core.Entities;
using Valsaria.Utils;

namespace Prometheus.Core.HttpResponses
{
    public class FormInviateHttpResponse : HttpResponse
    {
        public ObservableCollection<FormInviata> forms_inviate { get; set; }
    }
}

/*
 * Declares three methods a page implements to receive availability lists, missing required fields
 * and product variants.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using Prometheus.Core.Entities;
using Xamarin.Forms;

namespace Prometheus.Core
{
    public interface IBookPage
    {
        void SetAvailability(IList<Blocco> Blocchi, IList<Festivita> Festivita, IList<OpeningClosing> Chiusura, IList<OpeningClosing> Apertura, IList<string> GiorniChiusi);
        void SetRequiredFields(IList<MissingField> fields);
        void SetOptions(IList<ProdottoVariante> variables);
    }
}

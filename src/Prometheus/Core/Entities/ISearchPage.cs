/*
 * A loading page whose search results are a list of untyped objects.
 */
using System;
using System.Collections.Generic;
using Valsaria.UI.Pages;

namespace Prometheus.Core.Entities
{
    public interface ISearchPage: ILoadingPage
    {
        List<Object> SearchResults { get; set; }
    }
}

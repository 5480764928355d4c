/*
 * Launches an app by URI and reports the outcome as an awaited Boolean.
 */
using System;
using System.Threading.Tasks;

namespace Valsaria.Utils
{
    public interface IAppHandler
    {
        Task<Boolean> LaunchApp(String uri);
    }
}

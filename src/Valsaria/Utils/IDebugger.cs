/*
 * Writes any object as a line of debug output.
 */
using System;

namespace Valsaria.Utils
{
    public interface IDebugger
    {
        void WriteLine(Object value);
    }
}

/*
 * Null-reference exception type for a missing page, carrying no extra data.
 */
using System;

namespace Valsaria.Errors
{
    public class NullPageException : NullReferenceException
    {
        public NullPageException()
        {
        }
    }
}

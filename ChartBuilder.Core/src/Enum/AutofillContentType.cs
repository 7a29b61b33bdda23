/*
 * Autofill hint kinds, with None as the zero default, then Username or Password.
 */
using System;

namespace ChartBuilder.Core.Enum
{
    public enum AutofillContentType
    {
        None = 0,
        Username = 1,
        Password = 2
    }
}

/*
 * Wraps a failure to load a RehearsalMix file under a fixed message.
 */
using System;
namespace ChartBuilder.Core.Exceptions
{
    public class RehearsalMixFileException : Exception
    {
        public RehearsalMixFileException(Exception innerException) : base("Error loading file in RMix", innerException) { }
    }
}

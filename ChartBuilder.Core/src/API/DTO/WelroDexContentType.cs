/*
 * Enumerates WelroDex content kinds with explicit values, so reordering members keeps each number.
 */
using ChartBuilder.Core.Domain;

namespace ChartBuilder.Core.API.DTO
{
    public enum WelroDexContentType
    {
        CloudUpload = 18,
        Chart = 28,
        Pad = 33,
        Click = 12
    }
}

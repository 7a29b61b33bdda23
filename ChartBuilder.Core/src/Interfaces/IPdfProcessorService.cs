/*
 * Takes a pdf string, an output prefix and a destination, and yields the generated images as
 * strings.
 */
using System.Collections.Generic;

namespace ChartBuilder.Core.Interfaces
{
	public interface IPdfProcessorService
	{
		IEnumerable<string> GetGeneratedImagesFromPdf(string pdf, string outputPrefix, string destination);
	}
}

/*
 * Contract for applying a stylesheet from an input file to an output file.
 */
namespace Vector.VelroNo.Dev.XSLT
{
	internal interface IXSLTransformer
	{
		bool Transform (string inputFile, string outputFile, params string[] args);
	}
}

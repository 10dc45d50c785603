/*
 * Applies a precompiled XSLT stylesheet to an XML input file and writes the result to an output
 * file. Strings of the form "name=value" become stylesheet parameters. The public class forwards
 * every call to the internal implementation.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Xsl;
using System.Xml.XPath;
using Vector.VelroNo.Dev.Helper;

namespace Vector.VelroNo.Dev.XSLT
{
public  class XSLTransformer : IXSLTransformer
{

	public bool Transform (string inputFile, string outputFile, params string[] args)
	{
		return mImpl.Transform (inputFile, outputFile, args);
	}

	private XSLTransformerImpl mImpl = new XSLTransformerImpl ();
}

internal class XSLTransformerImpl : IXSLTransformer
{
	public bool Transform (string inputFile, string outputFile, params string[] args)
	{
		var transform = new XslCompiledTransform();
		transform.Load(typeof(AR4PP));
		// These are the stylesheet's own xsl:output settings, and the writer is built from them so
		// they apply to the result.
		var outputSettings = transform.OutputSettings; 

		FileHelper.EnsureDirectoryPathExists(outputFile);

		var argumentList = new XsltArgumentList();
		if (args != null)
			{
				foreach (var arg in args)
				{
					if (!string.IsNullOrEmpty(arg))
					{
						// For example, "mode=full" adds the parameter mode with the value "full";
						// "a=b=c" splits into three parts and throws, and null or empty entries
						// are skipped.
						var splitArgs = arg.Split('=');
						if (splitArgs.Length != 2)
						{
							throw new ArgumentException("args");
						}

						var key = splitArgs[0];
						var argObject = splitArgs[1];

						argumentList.AddParam(key, String.Empty, argObject);
					}
				}
			}

			using (var writer = XmlWriter.Create(outputFile, outputSettings))
			{
				var readerSettings = new XmlReaderSettings();
				readerSettings.IgnoreComments = false;
				// Comments are kept for the stylesheet, but whitespace-only text is dropped before
				// the transform.
				readerSettings.IgnoreWhitespace = true;
				using (var reader = XmlReader.Create(inputFile, readerSettings))
				{
					// always returns true ... 
					transform.Transform (reader, argumentList, writer);
					return true;
				}
			}
		
	}
}
}

/*
 * Checks that XSLTransformer.Transform, called with only input and output paths, writes the input
 * re-indented into a folder that does not exist yet, and that each extra argument must be a single
 * name=value pair. Also checks that FileHelper.TempFile puts its file alone in a new directory,
 * which Dispose deletes with everything in it.
 */
using System;
using System.IO;
using Vector.VelroNo.Dev.Helper;
using Vector.VelroNo.Dev.XSLT;
using Xunit;

namespace VectorVelrono.Tests
{
    public class XSLTransformerTests
    {
        [Fact]
        public void TransformCopiesTheDocumentIndentedIntoANewFolder()
        {
            using (var temp = new FileHelper.TempFile())
            {
                File.WriteAllText(temp.Path, "<a x=\"1\"><!-- note --><b y=\"2\">text</b></a>");
                string output = Path.Combine(Path.GetDirectoryName(temp.Path), "new", "out.xml");

                Assert.True(new XSLTransformer().Transform(temp.Path, output));

                string[] lines = File.ReadAllLines(output);
                // The first output line is skipped; the rest must show two-space indentation, with
                // the comment and the attributes kept.
                Assert.Equal(new[] { "<a x=\"1\">", "  <!-- note -->", "  <b y=\"2\">text</b>", "</a>" }, lines[1..]);
            }
        }

        [Fact]
        public void ArgsMustBeOneNameValuePairAndEmptyOnesAreSkipped()
        {
            using (var temp = new FileHelper.TempFile())
            {
                File.WriteAllText(temp.Path, "<a/>");
                string output = temp.Path + ".out";
                var transformer = new XSLTransformer();

                // An argument with more than one equals sign, or with none, throws; empty and null
                // arguments are skipped, so the call with only mode=full succeeds.
                Assert.Throws<ArgumentException>(() => transformer.Transform(temp.Path, output, "a=b=c"));
                Assert.Throws<ArgumentException>(() => transformer.Transform(temp.Path, output, "flag"));
                Assert.True(transformer.Transform(temp.Path, output, "", null, "mode=full"));
            }
        }

        [Fact]
        public void TempFileLivesAloneInADirectoryThatDisposeRemoves()
        {
            var temp = new FileHelper.TempFile();
            string directory = Path.GetDirectoryName(temp.Path);
            Assert.Empty(Directory.GetFileSystemEntries(directory));
            File.WriteAllText(temp.Path, "data");
            File.WriteAllText(Path.Combine(directory, "beside.txt"), "data");

            temp.Dispose();

            // Dispose removes the whole directory even though beside.txt was added next to the
            // temp file.
            Assert.False(Directory.Exists(directory));
        }
    }
}

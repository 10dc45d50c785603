using System.Linq;
using Vector.VelroNo.Dev.XSLT;

namespace Transform
{
    /// <summary>
    /// Does the caller's part: Transform &lt;input.xml&gt; &lt;output.xml&gt; [name=value ...]
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            new XSLTransformer().Transform(args[0], args[1], args.Skip(2).ToArray());
        }
    }
}

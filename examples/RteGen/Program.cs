using System.IO;
using Interop.DVGenAPILib;
using Vector.Velrono.MicrosarRteGenSerializer;

namespace RteGen
{
    /// <summary>
    /// Does the host's part: RteGen &lt;model.json&gt; &lt;output.json&gt;. The model is read by the
    /// stand-in object model, since the host tool cannot be had here.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            IGenServiceAPI serviceapi = GenModel.Load(args[0]);
            try
            {
                new MicrosarRteGenSerializer().SerializeGenData(serviceapi, Path.GetFullPath(args[1]));
            }
            catch (MicrosarRteGenSerializer.SerializerException)
            {
                // The errors were already written through ReportErrorText.
                return 1;
            }
            return 0;
        }
    }
}

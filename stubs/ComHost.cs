// Stand-in for COM activation, which this platform lacks: it hands a new PdfEngine to a wrapper
// made with the plain constructor, the way CreateObject would hand it the engine's COM object.
using System.Reflection;

namespace WfrStubs
{
    public static class ComHost
    {
        // Sets the wrapper's private engine field. wfrPdf_create stays false: the stand-in is no
        // COM reference, so Dispose has nothing to release.
        public static T Attach<T>(T wrapper)
        {
            wrapper.GetType().GetField("wfrPdf", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(wrapper, new PdfEngine());
            return(wrapper);
        }
    }
}

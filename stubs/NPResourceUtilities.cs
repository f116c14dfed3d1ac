// Stand-in for the photo application's resource helper (Nokia.NokiaPhotos.NPResources): reads the
// resources embedded in this assembly, among them NPResources.ClientSchema_NokiaPhotos.xml.
using System.IO;

namespace Nokia.NokiaPhotos.NPResources
{
    public static class NPResourceUtilities
    {
        /// <summary>
        /// The text of the named embedded resource, or null when there is none.
        /// </summary>
        public static string LoadembeddedResourceFile(string name)
        {
            using (Stream resource = typeof(NPResourceUtilities).Assembly.GetManifestResourceStream(name))
            {
                if (resource == null)
                    return null;
                using (StreamReader reader = new StreamReader(resource))
                    return reader.ReadToEnd();
            }
        }
    }
}

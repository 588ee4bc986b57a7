using System.IO;
using System.Reflection;

namespace MAMP.Helpers
{
    /// <summary>
    /// Reads the program's embedded resources. Not System.Resources.ResourceManager.
    /// </summary>
    public static class ResourceManager
    {
        /// <summary>
        /// From embeded resources reads all text
        /// </summary>
        public static string GetResourceText(string manifestName)
        {
            Assembly asm = Assembly.GetExecutingAssembly();
            using (Stream stream = asm.GetManifestResourceStream(manifestName))
            {
                using (StreamReader reader = new StreamReader(stream))
                {
                    return reader.ReadToEnd();
                }
            }
        }
    }
}

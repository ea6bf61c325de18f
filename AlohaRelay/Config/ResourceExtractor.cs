/*
 * Copies an embedded resource of the executing assembly to a file on disk, replacing any existing
 * file; a missing resource throws only after the old file has been deleted.
 */
using System;
using System.IO;
using System.Reflection;

namespace AlohaRelay.Config
{
    public static class ResourceExtractor
    {
        public static void ExtractResourceToFile(string resourceName, string filename)
        {
            if (File.Exists(filename))
                File.Delete(filename);

            if (!File.Exists(filename))
            {
                var assembly = Assembly.GetExecutingAssembly();
                using (var resourceStream = assembly.GetManifestResourceStream(resourceName))
                {
                    if (resourceStream == null) throw new Exception($"Embedded resource not found: {resourceName}");
                    using (var fileStream = new FileStream(filename, FileMode.Create))
                    {
                        // The whole resource is buffered in memory, sized from the stream's
                        // length.
                        var buffer = new byte[resourceStream.Length];
                        resourceStream.Read(buffer, 0, buffer.Length);
                        fileStream.Write(buffer, 0, buffer.Length);
                    }
                }
            }

        }
    }
}

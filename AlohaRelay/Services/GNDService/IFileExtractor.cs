/*
 * Copies source files into place and reads them back as typed record lists.
 */
using System.Collections.Generic;

namespace AlohaRelay.Services.GNDService
{
    public interface IFileExtractor
    {
        void CopyFileIfNotExist(string sourcePath, string fileName);

        void CopyFiles(string sourcePath);

        List<T> ReadFile<T>() where T : class;
    }
}

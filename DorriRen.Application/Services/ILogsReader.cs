/*
 * Reads the file at the given path into a read-only list of strings.
 */
using System.Collections.Generic;

namespace DorriRen.Application.Services
{
    public interface ILogsReader
    {
        IReadOnlyList<string> ReadLogsFromFile(string filePath);
    }
}

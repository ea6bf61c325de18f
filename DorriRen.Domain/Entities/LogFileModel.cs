namespace DorriRen.Domain.Entities
{
    /// <summary>
    /// The log file picked for import: its full path and its file name.
    /// </summary>
    public class LogFileModel
    {
        public LogFileModel(string path, string fileName)
        {
            Path = path;
            FileName = fileName;
        }

        public string Path { get; }

        public string FileName { get; }
    }
}

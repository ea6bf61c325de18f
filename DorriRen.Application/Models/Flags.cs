/*
 * Shared flags that both start false; readonly stops reassignment, but WithValue still changes
 * them for every reader.
 */
namespace DorriRen.Application.Models
{
    public static class Flags
    {
        public static readonly Flag CanProcessData = new Flag("CanProcessData", false);
        public static readonly Flag CanSaveData = new Flag("CanSaveData", false);
    }
}

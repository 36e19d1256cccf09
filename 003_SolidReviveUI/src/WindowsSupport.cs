using System.IO;

namespace SolidReviveUI
{
    public static class WindowsSupport
    {
        /// <summary>
        /// Deletes the files directly in the folder (not its subfolders); a missing folder holds
        /// nothing to delete.
        /// </summary>
        public static void DeleteAllFiles(string folder)
        {
            if (!Directory.Exists(folder))
                return;

            foreach (var file in Directory.GetFiles(folder))
                File.Delete(file);
        }
    }
}

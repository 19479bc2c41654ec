/*
 * Gives each test its own folder under the temp path, with a helper that writes text files at
 * relative paths, and removes the folder on Dispose.
 */
using System;
using System.IO;

namespace IxteRix.Tests
{
    /// <summary>
    /// A new empty folder under the temp folder, deleted afterwards.
    /// </summary>
    internal sealed class TestFolder : IDisposable
    {
        public TestFolder()
        {
            // A GUID in the name keeps the folders of different tests and runs apart.
            Path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "ixterix-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path);
        }

        public string Path { get; private set; }

        public string Write(string relative, string text)
        {
            string file = System.IO.Path.Combine(Path, relative);
            // Creates the parent folders first, so a path like a/b/deep.txt can be written in one
            // call.
            Directory.CreateDirectory(System.IO.Path.GetDirectoryName(file));
            File.WriteAllText(file, text);
            return file;
        }

        public void Dispose()
        {
            Directory.Delete(Path, true);
            // Also deletes files beside the folder whose names start with its name, such as an
            // archive written as the folder path plus .zip; folders matched this way are left in
            // place.
            foreach (string sibling in Directory.GetFileSystemEntries(System.IO.Path.GetDirectoryName(Path), System.IO.Path.GetFileName(Path) + "*"))
            {
                if (File.Exists(sibling))
                {
                    File.Delete(sibling);
                }
            }
        }
    }
}

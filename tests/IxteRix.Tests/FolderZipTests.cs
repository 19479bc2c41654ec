/*
 * Tests FolderZip round trips: a compressed folder extracts back whole, an archive entry that
 * points above the target is not written, a password zip of a folder holds only its top-level
 * files, and the native zip calls report false for missing paths. Archives are built either by
 * FolderZip itself or directly with SharpZipLib's ZipOutputStream.
 */
using System.IO;
using System.Linq;
using ICSharpCode.SharpZipLib.Zip;
using IxteRix.Common;
using Xunit;

namespace IxteRix.Tests
{
    public class FolderZipTests
    {
        [Fact]
        public void CompressDirectoryThenExtract_GivesBackNestedFilesAndEmptyFolders()
        {
            using (TestFolder folder = new TestFolder())
            {
                string source = Path.Combine(folder.Path, "src");
                folder.Write(Path.Combine("src", "top.txt"), "top");
                folder.Write(Path.Combine("src", "a", "b", "deep.txt"), "deep");
                Directory.CreateDirectory(Path.Combine(source, "empty"));
                string zip = Path.Combine(folder.Path, "out.zip");
                string target = Directory.CreateDirectory(Path.Combine(folder.Path, "dst")).FullName;

                FolderZip z = new FolderZip();
                // 6 is the compression level; the empty folder was created so the test can check
                // that directory entries survive as well as files.
                z.CompressDirectory(source, zip, 6);
                z.Extract(zip, target);

                Assert.Equal("top", File.ReadAllText(Path.Combine(target, "top.txt")));
                Assert.Equal("deep", File.ReadAllText(Path.Combine(target, "a", "b", "deep.txt")));
                Assert.True(Directory.Exists(Path.Combine(target, "empty")));
            }
        }

        [Fact]
        public void Extract_SkipsEntriesThatResolveOutsideTheTarget()
        {
            using (TestFolder folder = new TestFolder())
            {
                string zip = Path.Combine(folder.Path, "evil.zip");
                using (ZipOutputStream s = new ZipOutputStream(File.Create(zip)))
                {
                    // "../escaped.txt" resolves to the TestFolder itself, one level above dst, so
                    // writing it would put a file outside the target.
                    foreach (string name in new[] { "../escaped.txt", "inside.txt" })
                    {
                        s.PutNextEntry(new ZipEntry(name));
                        s.Write(new byte[] { 65 }, 0, 1);
                    }
                }
                string target = Directory.CreateDirectory(Path.Combine(folder.Path, "dst")).FullName;

                new FolderZip().Extract(zip, target);

                Assert.True(File.Exists(Path.Combine(target, "inside.txt")));
                // The escaping entry is skipped without failing the whole extraction, since
                // inside.txt is still written.
                Assert.False(File.Exists(Path.Combine(folder.Path, "escaped.txt")));
            }
        }

        [Fact]
        public void ZipFileDirWithPassword_ReadsBackOnlyWithIt()
        {
            using (TestFolder folder = new TestFolder())
            {
                folder.Write(Path.Combine("data", "a.txt"), "secret");
                folder.Write(Path.Combine("data", "sub", "skipped.txt"), "not packed");
                string zip = Path.Combine(folder.Path, "data.zip");

                // The third argument turns the password on; the file in sub is left out, so only
                // files directly in the folder are packed.
                new FolderZip().ZipFileDir(Path.Combine(folder.Path, "data"), zip, true);

                using (ZipFile file = new ZipFile(zip))
                {
                    ZipEntry entry = Assert.Single(file.Cast<ZipEntry>());
                    Assert.EndsWith("a.txt", entry.Name);
                    Assert.True(entry.IsCrypted);
                    // Without the password the entry cannot be read; once FolderZip.RsaPassword is
                    // set, the same entry reads back.
                    Assert.Throws<ZipException>(() => new StreamReader(file.GetInputStream(entry)).ReadToEnd());
                    file.Password = FolderZip.RsaPassword;
                    Assert.Equal("secret", new StreamReader(file.GetInputStream(entry)).ReadToEnd());
                }
            }
        }

        [Fact]
        public void ZipFile_GivesFalseWithoutItsNativeLibrary()
        {
            // Both calls get paths that do not exist and must report false instead of throwing.
            Assert.False(FolderZip.zipfile("missing-folder", "missing.zip"));
            Assert.False(FolderZip.unzipfile("missing.zip", "missing-folder"));
        }
    }
}

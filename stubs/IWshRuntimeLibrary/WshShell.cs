// Stand-in for the Windows Script Host COM interop (IWshRuntimeLibrary) that Common/Tssb.cs uses:
// CreateShortcut(path).TargetPath gives the local base path written in the .lnk file's LinkInfo.
using System;
using System.IO;
using System.Text;

namespace IWshRuntimeLibrary
{
    public interface IWshShortcut
    {
        string TargetPath { get; }
    }

    public class WshShell
    {
        private class Shortcut : IWshShortcut
        {
            public string TargetPath { get; set; }
        }

        private const int HasLinkTargetIDList = 0x1;
        private const int HasLinkInfo = 0x2;
        private const int VolumeIDAndLocalBasePath = 0x1;

        public object CreateShortcut(string pathLink)
        {
            Shortcut shortcut = new Shortcut { TargetPath = "" };
            if (!File.Exists(pathLink))
            {
                return shortcut;
            }
            byte[] data = File.ReadAllBytes(pathLink);
            // The header is 0x4C bytes; LinkFlags lies at offset 20.
            int flags = BitConverter.ToInt32(data, 20);
            int offset = 0x4C;
            if ((flags & HasLinkTargetIDList) != 0)
            {
                offset += 2 + BitConverter.ToUInt16(data, offset);
            }
            if ((flags & HasLinkInfo) != 0)
            {
                int linkInfoFlags = BitConverter.ToInt32(data, offset + 8);
                if ((linkInfoFlags & VolumeIDAndLocalBasePath) != 0)
                {
                    int start = offset + BitConverter.ToInt32(data, offset + 16);
                    int end = Array.IndexOf(data, (byte)0, start);
                    shortcut.TargetPath = Encoding.Default.GetString(data, start, end - start);
                }
            }
            return shortcut;
        }
    }
}

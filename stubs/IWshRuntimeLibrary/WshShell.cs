// Stands in for Windows Script Host's object model (the "Windows Script Host Object Model" type
// library, used through the generated Interop.IWshRuntimeLibrary.dll, which the dotnet CLI can't
// import): only what the installer calls for its desktop shortcut, WshShellClass.CreateShortcut and
// IWshShortcut.TargetPath / Description / IconLocation / Save. Save writes the shortcut file itself
// in the Shell Link (.lnk) format: header, link info holding the local target path, then the
// description and icon location strings.
using System;
using System.IO;
using System.Text;

namespace IWshRuntimeLibrary
{
    public interface WshShell
    {
        object CreateShortcut(string PathLink);
    }

    public class WshShellClass : WshShell
    {
        public object CreateShortcut(string PathLink)
        {
            return new WshShortcut(PathLink);
        }
    }

    public interface IWshShortcut
    {
        string TargetPath { get; set; }
        string Description { get; set; }
        string IconLocation { get; set; }
        void Save();
    }

    class WshShortcut : IWshShortcut
    {
        private readonly string pathLink;

        public WshShortcut(string pathLink)
        {
            this.pathLink = pathLink;
        }

        public string TargetPath { get; set; } = "";
        public string Description { get; set; } = "";
        // "path,index" as WSH takes it; without ",index" the index is 0.
        public string IconLocation { get; set; } = "";

        public void Save()
        {
            string iconPath = IconLocation ?? "";
            int iconIndex = 0;
            int comma = iconPath.LastIndexOf(',');
            if (comma >= 0 && int.TryParse(iconPath.Substring(comma + 1), out iconIndex))
                iconPath = iconPath.Substring(0, comma);
            string description = Description ?? "";

            using (BinaryWriter w = new BinaryWriter(File.Create(pathLink)))
            {
                // ShellLinkHeader, 76 bytes
                w.Write(0x4C);
                w.Write(new Guid("00021401-0000-0000-C000-000000000046").ToByteArray());
                int flags = 0x02 | 0x80;                    // HasLinkInfo | IsUnicode
                if (description != "") flags |= 0x04;       // HasName
                if (iconPath != "") flags |= 0x40;          // HasIconLocation
                w.Write(flags);
                w.Write(0);                                 // FileAttributes
                w.Write(0L); w.Write(0L); w.Write(0L);      // creation, access and write times
                w.Write(0);                                 // FileSize
                w.Write(iconIndex);
                w.Write(1);                                 // ShowCommand: SW_SHOWNORMAL
                w.Write((short)0);                          // HotKey
                w.Write((short)0); w.Write(0); w.Write(0);  // reserved

                // LinkInfo: a 0x24-byte header (with the Unicode offsets), the VolumeID of a fixed
                // drive with an empty label, then the target path and an empty common path suffix,
                // first in ANSI and then in UTF-16.
                byte[] ansiPath = Encoding.ASCII.GetBytes(TargetPath + "\0");
                byte[] unicodePath = Encoding.Unicode.GetBytes(TargetPath + "\0");
                const int headerSize = 0x24, volumeIdSize = 0x11;
                int localBasePath = headerSize + volumeIdSize;
                int pathSuffix = localBasePath + ansiPath.Length;
                int padding = (pathSuffix + 1) % 2;
                int localBasePathUnicode = pathSuffix + 1 + padding;
                int pathSuffixUnicode = localBasePathUnicode + unicodePath.Length;
                w.Write(pathSuffixUnicode + 2);             // LinkInfoSize
                w.Write(headerSize);
                w.Write(1);                                 // VolumeIDAndLocalBasePath
                w.Write(headerSize);                        // VolumeIDOffset
                w.Write(localBasePath);
                w.Write(0);                                 // no CommonNetworkRelativeLink
                w.Write(pathSuffix);
                w.Write(localBasePathUnicode);
                w.Write(pathSuffixUnicode);
                w.Write(volumeIdSize);
                w.Write(3);                                 // DRIVE_FIXED
                w.Write(0);                                 // DriveSerialNumber
                w.Write(0x10);                              // VolumeLabelOffset
                w.Write((byte)0);                           // empty label
                w.Write(ansiPath);
                w.Write(new byte[1 + padding]);
                w.Write(unicodePath);
                w.Write((short)0);

                // StringData: counted UTF-16 strings in the format's order, name before icon.
                if (description != "")
                    WriteCountedString(w, description);
                if (iconPath != "")
                    WriteCountedString(w, iconPath);
                w.Write(0);                                 // TerminalBlock
            }
        }

        private static void WriteCountedString(BinaryWriter w, string value)
        {
            w.Write((ushort)value.Length);
            w.Write(Encoding.Unicode.GetBytes(value));
        }
    }
}

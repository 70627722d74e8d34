// Stand-in for MelveNia's writing of files on this machine (MelveNia is WPF and builds on Windows only):
//   SettingsTool settings PLAIN.xml settings.txt   writes MelveNiaSettings.Content from a plain XML
//                                                  through MelveNiaSettings.writeSettings
//   SettingsTool mib PLAIN.xml NAME.mib            writes a MibDevice encrypted as MibIO reads it
using System;
using System.IO;
using System.Security.Cryptography;
using System.Xml.Serialization;
using Base;

namespace SettingsTool
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length == 3 && args[0] == "settings")
            {
                MelveNiaSettings.Content content;
                using (FileStream fs = File.OpenRead(args[1]))
                    content = (MelveNiaSettings.Content)new XmlSerializer(typeof(MelveNiaSettings.Content)).Deserialize(fs);
                return MelveNiaSettings.writeSettings(args[2], content) == null ? 0 : 1;
            }
            if (args.Length == 3 && args[0] == "mib")
            {
                XmlSerializer serializer = new XmlSerializer(typeof(MibDevice));
                MibDevice mibDevice;
                using (FileStream fs = File.OpenRead(args[1]))
                    mibDevice = (MibDevice)serializer.Deserialize(fs);
                using (FileStream fs = new FileStream(args[2], FileMode.Create, FileAccess.Write))
                using (CryptoStream cs = new CryptoStream(fs, Rijndael.Create().CreateEncryptor(LicenceManager.a1B2c3D4e5F6g7H7, LicenceManager.a1B2c3D4e5F6g7H8), CryptoStreamMode.Write))
                    serializer.Serialize(cs, mibDevice);
                return 0;
            }
            Console.Error.WriteLine("usage: SettingsTool settings|mib PLAIN.xml TARGET");
            return 2;
        }
    }
}

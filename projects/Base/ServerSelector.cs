/*
 * Chooses one server from ArgosServerSwitch once, in the static constructor. From that choice it
 * derives a brand name, a byte code and a BrandingBase object with that brand's settings. There is
 * no setter, so switching brand means editing the constructor. Any unmatched value, such as
 * invalid, gives "UNDEFINED" and a null settings object.
 */
namespace Base
{
    public class ServerSelector
    {
        public enum ArgosServerSwitch : int
        {
            invalid = 0x00,
            GARDERIA_TERRA = 0x01,
            ZENSAVEL = 0x02,
            GARDERIA_KD = 0x03
        }

        static ArgosServerSwitch selectedServer;

        static ServerSelector()
        {
            //this section defines selectedserver
            selectedServer = ArgosServerSwitch.GARDERIA_TERRA;
        }

        public static string GetBranding()
        {
            switch (selectedServer)
            {
                case ArgosServerSwitch.GARDERIA_TERRA:
                    return "Argos Printer Management";
                case ArgosServerSwitch.GARDERIA_KD:
                    return "Argos Printer Management";
                case ArgosServerSwitch.ZENSAVEL:
                    return "TorleNo";
                default:
                    return "UNDEFINED";
            }
        }

        public static byte GetBrandingAsByte()
        {
            // Returns the enum number itself, for example GARDERIA_TERRA gives 1 and invalid gives
            // 0.
            return (byte) selectedServer;
        }

        /// <summary>
        /// This replaces any existing file with the brand name. Nothing here catches errors from
        /// File.WriteAllText, such as a missing folder.
        /// </summary>
        public static void WriteBrandingFile(string fileName)
        {
            System.IO.File.WriteAllText(fileName,GetBranding());
        }

        public static Base.BrandingBase CreateCustomStringsProvider()
        {
            switch (selectedServer)
            {
                case ArgosServerSwitch.GARDERIA_TERRA:
                    return new Branding_DorsaTo_TerraServer();
                case ArgosServerSwitch.GARDERIA_KD:
                    return new Branding_DorsaTo_KdServer();
                case ArgosServerSwitch.ZENSAVEL:
                    return new Branding_TorleNo();
                // Callers get null for invalid and must check it before reading any field.
                default:
                    return null;
            }
        }
    }
}

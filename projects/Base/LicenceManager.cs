namespace Base
{
    /// <summary>
    /// Holds the key (a1B2c3D4e5F6g7H7) and the IV (a1B2c3D4e5F6g7H8) of every Rijndael stream that
    /// the programs write and read: settings, device list, .mib files, .ip files and the Argos config.
    /// </summary>
    public class LicenceManager
    {
        public static byte[] a1B2c3D4e5F6g7H7;
        public static byte[] a1B2c3D4e5F6g7H8;

        static LicenceManager()
        {
            initialize();
        }

        /// <summary>
        /// Sets the key and the IV; called first by the collector and the configuration program.
        /// </summary>
        public static void initialize()
        {
            a1B2c3D4e5F6g7H7 = new byte[] { 0x41, 0x72, 0x67, 0x6F, 0x73, 0x50, 0x72, 0x69, 0x6E, 0x74, 0x65, 0x72, 0x4D, 0x61, 0x6E, 0x61,
                                            0x67, 0x65, 0x6D, 0x65, 0x6E, 0x74, 0x2D, 0x5A, 0x61, 0x6C, 0x74, 0x65, 0x54, 0x65, 0x63, 0x21 };
            a1B2c3D4e5F6g7H8 = new byte[] { 0x4D, 0x65, 0x6C, 0x76, 0x65, 0x4E, 0x69, 0x61, 0x2D, 0x47, 0x61, 0x6C, 0x73, 0x61, 0x52, 0x6F };
        }
    }
}

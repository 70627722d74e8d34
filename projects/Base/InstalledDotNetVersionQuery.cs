using System;
using Microsoft.Win32;

namespace Base
{
    /// <summary>
    /// The installed .NET Framework 4 version (major, minor, sub) as the registry keeps it. 0.0.0
    /// when it can't be read.
    /// </summary>
    public class InstalledDotNetVersionQuery
    {
        public int major;
        public int minor;
        public int sub;

        public InstalledDotNetVersionQuery()
        {
            try
            {
                string version = Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full", "Version", null) as string;
                string[] tuples = version.Split('.');
                major = int.Parse(tuples[0]);
                minor = int.Parse(tuples[1]);
                sub = int.Parse(tuples[2]);
            }
            catch (Exception exc)
            {
                TextLog.AddMessage(exc, "InstalledDotNetVersionQuery");
            }
        }
    }
}

/*
 * Static values fixed on first use: the folder of the program that started the process, and this
 * assembly's version as text.
 */
using System;
using System.IO;
using System.Reflection;

namespace Base
{
    public class LocalDefinitions
    {
        public static string EXE_PATH = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
        public static string VERSION_STRING = Assembly.GetExecutingAssembly().GetName().Version.ToString();
    }
}

using Base;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ZalteTec.Upload
{
    /// <summary>
    /// Builds one tab-separated record line. Tabs and newlines inside text are escaped so that a
    /// value cannot split a field or a line.
    /// </summary>
    public class UploadSerializer
    {
        private List<string> headers;
        private List<string> items;

        /// <summary>
        /// The header always has three fields: the dealer GUID, the customer name and the collector
        /// version.
        /// </summary>
        public UploadSerializer(Version collectorVersion, string customerName)
        {
            items = new List<string>();
            var fhGuid = CLIENT_SELECTOR.fachhaendlerGuid;

            headers = new List<string>();
            headers.Add(fhGuid);
            headers.Add(replaceInvalidChars(customerName));
            headers.Add(collectorVersion.ToString());
        }

        public void Add(string item)
        {
            items.Add(replaceInvalidChars(item));
        }

        public void Add(bool item)
        {
            items.Add(item.ToString());
        }

        /// <summary>
        /// null is written as the literal "NULL", which keeps it distinct from "False".
        /// </summary>
        public void Add(bool? item)
        {
            string strItem = "NULL";

            if (item != null)
            {
                strItem = item.Value.ToString();
            }

            items.Add(strItem);
        }

        /// <summary>
        /// Integer arguments also end up here through implicit conversion, so they are formatted
        /// with the deDE culture.
        /// </summary>
        public void Add(double item)
        {
            items.Add(stringify(item));
        }

        public void Add(DateTime item)
        {
            items.Add(stringify(item));
        }

        public string getUploadStringWithMessageHeader()
        {
            string message = string.Empty;
            foreach (var header in headers)
            {
                message += header + "\t";
            }

            message += getUploadString();

            return message;
        }

        /// <summary>
        /// Items are joined with tabs and no trailing tab. Calling this with no items throws,
        /// because Last() fails on an empty list.
        /// </summary>
        public string getUploadString()
        {
            string message = string.Empty;

            for (int i = 0; i < items.Count - 1; i++)
            {
                message += items[i] + "\t";
            }

            message += items.Last();

            return message;
        }

        private static string stringify(DateTime datum)
        {
            return datum.ToString(Definitions.deDE);
        }

        private static string stringify(double number)
        {
            return number.ToString(Definitions.deDE);
        }

        private static string replaceInvalidChars(string input)
        {
            if (input != null)
            {
                // For example, "a\tb\r\n" becomes "a<TAB>b<NL>", because carriage returns are
                // dropped.
                return input.Replace("\t", "<TAB>").Replace("\n", "<NL>").Replace("\r", string.Empty);
            }
            else
            {
                return string.Empty;
            }
        }
    }
}

/*
 * Holds one error as three strings: a timestamp, a type and a message. The parameterless
 * constructor stamps the current UTC time in en-US format. GetConnectionError overwrites all three
 * fields in place.
 */
using System;
using System.Globalization;

namespace Smart_Control.NET_wrapper
{
    public class Error
    {

        public String datetime;
        public String type;
        public String text;
        public Error()
        {
            this.datetime = DateTime.UtcNow.ToString(CultureInfo.GetCultureInfo("en-US"));
            this.type = "";
            this.text = "";
        }

        public Error(String datetime, String type, String text)
        {

            this.datetime = datetime;
            this.type = type;
            this.text = text;
        }

        /// <summary>
        /// This mutates the existing object and returns nothing, so callers read the fields
        /// afterwards.
        /// </summary>
        public void GetConnectionError()
        {
            this.datetime = DateTime.UtcNow.ToString(CultureInfo.GetCultureInfo("en-US"));
            this.type = "ERROR";
            this.text = "No connection with Smart Control";

        }
    }
}

// The version check's address and encoding. This class hides nothing: both values come from the
// settings, appSettings S2FverUri and S2FverEncoding of the running program's .config.
using System.Configuration;

namespace bak.ints
{
    public static class ftmsgtohtml
    {
        public static string do_gets()
        {
            return ConfigurationManager.AppSettings["S2FverUri"];
        }

        public static string do_ge()
        {
            return ConfigurationManager.AppSettings["S2FverEncoding"];
        }
    }
}

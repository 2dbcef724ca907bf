using System;
using System.Linq;

namespace BeltaNix
{
    /// <summary>
    /// Text helpers for API requests.
    /// </summary>
    public static class StringFormat
    {
        // A comma-separated field list with the blanks around each name and the empty names taken
        // out, so " tid, ,created" gives "tid,created".
        public static string uf_getFieldList(string aStrFields)
        {
            return string.Join(",", aStrFields.Split(',').Select(f => f.Trim()).Where(f => f != ""));
        }
    }
}

using System;
using System.Globalization;

namespace cybevex
{
    public class getID : Proste
    {
        // The SQL condition that the date column pole lies in the days from od to do, both included
        public string Dat(string user, string g, string idurzadzenia, DateTime od, string pole, DateTime @do)
        {
            return string.Format(CultureInfo.InvariantCulture, "{0} between '{1:yyyy-MM-dd}' and '{2:yyyy-MM-dd}'", pole, od, @do);
        }
    }
}

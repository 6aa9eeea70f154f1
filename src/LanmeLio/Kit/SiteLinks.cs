using System;
using System.Collections.Generic;
using System.Text;

namespace LanmeLio.Kit
{
    /// <summary>Links to lanmelio.com pages, with the parameters that the page reads.</summary>
    internal static class SiteLinks
    {
        public const string Site = "https://lanmelio.com";

        /// <summary>
        /// The page's link with each parameter escaped. Empty values are left out, so an unknown
        /// value never reaches the page as a blank filter.
        /// </summary>
        public static string Go(string page, Dictionary<string, string> parameters)
        {
            StringBuilder sb = new StringBuilder(Site + "/" + page.TrimStart('/'));
            char sep = '?';
            if (parameters != null)
                foreach (KeyValuePair<string, string> p in parameters)
                {
                    if (string.IsNullOrEmpty(p.Value)) continue;
                    sb.Append(sep).Append(Uri.EscapeDataString(p.Key)).Append('=').Append(Uri.EscapeDataString(p.Value));
                    sep = '&';
                }
            return sb.ToString();
        }

        /// <summary>A parameter set from key, value pairs.</summary>
        public static Dictionary<string, string> P(params string[] pairs)
        {
            return With(new Dictionary<string, string>(), pairs);
        }

        /// <summary>Adds key, value pairs to the set, replacing a key that is there, and returns
        /// the set.</summary>
        public static Dictionary<string, string> With(Dictionary<string, string> set, params string[] pairs)
        {
            for (int i = 0; i + 1 < pairs.Length; i += 2) set[pairs[i]] = pairs[i + 1];
            return set;
        }

        /// <summary>
        /// The parameters that name the PC: maker, model and product code. Serial numbers and user
        /// names never go into a link.
        /// </summary>
        public static Dictionary<string, string> Machine(MachineInfo m)
        {
            if (m == null) return P();
            return P("maker", m.Maker, "model", m.FriendlyModel, "product", MachineInfo.Useful(m.ProductCode));
        }
    }
}

using System;
using System.Collections.Generic;

namespace SelreRa
{
    public static partial class SelreRaElemToString
    {
        private static List<String> CorrectResponder(String temp)
        {
            // Drops the first three characters before splitting, so the input is expected to carry
            // a three-character prefix ahead of the first name part.
            temp = temp.Substring(3);
            var r = temp.Split(',');
            var c = new List<String>();
            foreach (var k in r)
            {
                if (k.Contains("="))
                {
                    var o = SelreRaOids.OidToText(k.Substring(0, k.IndexOf("=", StringComparison.Ordinal)));
                    // Unknown identifiers keep their original text; Insert(0) builds the list in
                    // reverse order.
                    if (o == null)
                        c.Insert(0, k.Replace("\\", ""));
                    else
                    {
                        temp = k.Replace(k.Substring(0, k.IndexOf("=", StringComparison.Ordinal)), o);
                        c.Insert(0, temp.Replace("\\", ""));
                    }
                }
                else if (c.Count == 0)
                    c.Insert(0, k.Replace("\\", ""));
                else
                    c[0] = c[0]+k.Replace("\\", "");
            }
            return c;
        }
    }

}

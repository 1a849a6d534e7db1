// Stand-in for the DAL's TargAddr, an address on the target: [ldt:][segment:]offset, each part a
// hex number, with an optional P (physical) or L (linear) suffix. Only FromString and ToString.
using System;
using System.Globalization;
using System.Linq;

namespace Intel.DAL.Builders
{
    public class TargAddr
    {
        private UInt64[] _parts;
        private String _suffix;

        public static TargAddr FromString(String text)
        {
            TargAddr addr = new TargAddr();
            String body = text.Trim();
            addr._suffix = @"";
            if (body.Length > 0 && @"PpLl".IndexOf(body[body.Length - 1]) >= 0)
            {
                addr._suffix = body.Substring(body.Length - 1).ToUpper();
                body = body.Substring(0, body.Length - 1);
            }
            String[] parts = body.Split(':');
            if (parts.Length > 3)
            {
                throw new FormatException(@"Not an address: " + text);
            }
            addr._parts = new UInt64[parts.Length];
            for (int i = 0; i < parts.Length; i++)
            {
                String part = parts[i].Trim();
                if (part.StartsWith(@"0x", StringComparison.OrdinalIgnoreCase))
                {
                    part = part.Substring(2);
                }
                if (!UInt64.TryParse(part, NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out addr._parts[i]))
                {
                    throw new FormatException(@"Not an address: " + text);
                }
            }
            return addr;
        }

        public override string ToString()
        {
            return String.Join(@":", _parts.Select(part => String.Format(@"0x{0:x}", part))) + _suffix;
        }
    }
}

using System.Globalization;
using System.Linq;
using System.Net;
using System.Windows.Controls;

namespace PathFinder3.Utils
{
    /// <summary>
    /// Accepts a dotted IPv4 address; the network tab's form is valid only when its address boxes
    /// hold no error.
    /// </summary>
    public class IpValidationRule : ValidationRule
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            string text = value as string;
            IPAddress ip;
            if (text != null && text.Count(c => c == '.') == 3 && IPAddress.TryParse(text, out ip))
                return ValidationResult.ValidResult;
            return new ValidationResult(false, "not an IP address");
        }
    }
}

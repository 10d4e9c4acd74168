/*
 * Wraps the account, command and raw text of one server response, plus static parsing helpers.
 */
using System.Diagnostics;

namespace TorleLix.Common;
[DebuggerDisplay("{this.GetType().Name}: {RawResponse}")]
public class BaseResponse(Account acc, ICommand cmd, string raw = "")
{
    public Account Account { get; set; } = acc;
    public ICommand Command { get; set; } = cmd;
    private string RawResponse { get; } = raw;
    /// <summary>
    /// Splits on '/' and replaces any part containing ';' with its second ';' segment, so a/b;c/
    /// gives a, c and an empty entry.
    /// </summary>
    internal static List<string> MakeList(string rawData, bool skipEmptyRawDataEntries = false)
    {
        StringSplitOptions options = skipEmptyRawDataEntries
            ? StringSplitOptions.RemoveEmptyEntries
            : StringSplitOptions.None;
        return rawData
                   .Split('/', options) // raw data
                   .Select(s => s.Contains(';')
                                    ? s.Split(';')[1]
                                    : s) // additional delimiter
                   .ToList();
    }
    /// <summary>
    /// Keeps the low 16 bits, so 65537 gives 1 and -1 gives 65535.
    /// </summary>
    internal static int LowerBits(string value)
        => (int)(Convert.ToInt64(value) & 0xffff);
}

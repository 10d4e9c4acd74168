// Wire text of a command, as the game-server session sends it and the stand-in server reads it:
//     <name>:<arg1>/<arg2>/...
// <name> is the CommandTypes member name. The arguments are the record's values joined by '/':
// bool as 1/0, enum as its number, BagPosition/ShopPosition as the 1-based slot, arrays element
// by element, numbers in invariant culture, other values as text. A command without arguments
// ends with ':' (e.g. "Poll:"). Command(text, args) takes a ready name; a text that already holds
// ':' is sent as it is with args appended ("PlayerDummySwap:301/1").
using System.Collections;
using System.Globalization;

namespace TorleLix.Common;

public abstract record Command : ICommand
{
    private readonly string? text, args;

    protected Command(CommandTypes type, string args) : this(type.ToString(), args) { }

    protected Command(string text, string args)
    {
        this.text = text;
        this.args = args;
    }

    /// <summary>
    /// The type is the CommandTypes member named like the record without "Command"; the arguments
    /// are the record's positional members in order.
    /// </summary>
    protected Command() { }

    public string CommandString()
    {
        if (text is not null)
            return text.Contains(':') ? text + args : text + ":" + args;
        var type = GetType();
        var values = type.GetConstructors()[0].GetParameters().Select(p => type.GetProperty(p.Name!)!.GetValue(this));
        return Enum.Parse<CommandTypes>(type.Name[..^"Command".Length]) + ":" + Join([.. values]);
    }

    protected static string Join(params object?[] values) => string.Join('/', values.Select(Arg));

    private static string? Arg(object? v) => v switch
    {
        bool b => b ? "1" : "0",
        Enum e => Convert.ToInt64(e).ToString(CultureInfo.InvariantCulture),
        BagPosition p => (p.RawIndex + 1).ToString(CultureInfo.InvariantCulture),
        ShopPosition p => (p.RawIndex + 1).ToString(CultureInfo.InvariantCulture),
        string s => s,
        IEnumerable list => string.Join('/', list.Cast<object?>().Select(Arg)),
        IFormattable f => f.ToString(null, CultureInfo.InvariantCulture),
        _ => v?.ToString()
    };
}

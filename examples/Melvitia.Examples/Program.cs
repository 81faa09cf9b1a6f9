// One short example per library, chosen by the first argument; the remaining arguments go to it.
var examples = new Dictionary<string, Action<string[]>>
{
    ["strings"] = StringUtilsExample.Run,
    ["convert"] = ConvertUtilsExample.Run,
    ["types"] = TypesExample.Run,
    ["exceptions"] = ExceptionsExample.Run,
    ["xport"] = XPortExample.Run,
    ["obtaza"] = ObtaZaExample.Run,
};

if (args.Length == 0 || !examples.TryGetValue(args[0], out var run))
{
    Console.Error.WriteLine("usage: Melvitia.Examples <" + string.Join("|", examples.Keys) + "> [arguments]");
    return 1;
}
run(args[1..]);
return 0;

// Does the part of the hosts, regasm and Explorer, that cannot run here.
using caltelin;

DPContextMenu menu = new();
if (args[0] == "register")
    DPContextMenu.Register(typeof(DPContextMenu));
else if (args[0] == "unregister")
    DPContextMenu.UnRegister(typeof(DPContextMenu));
else if (!menu.Initialize(args[1], args.Skip(2).ToArray()))
    Console.WriteLine("declined");
else
{
    foreach (var item in menu.GetMenuItems())
        Console.WriteLine("{0} ({1}): {2}", item.Caption, item.Verb, item.HelpText);
    Console.WriteLine("returned {0}", menu.ExecuteMenuItem(args[0]));
}

// Stand-in for LogicNP.EZShellExtensions, which no registry serves: what DPContextMenu and its host use.
using Microsoft.Win32;

namespace LogicNP.EZShellExtensions;

/// <summary>
/// Initialize stores folder and files, then calls OnInitialize; GetMenuItems collects items;
/// ExecuteMenuItem passes an item holding only the verb; registration writes or deletes one
/// ContextMenuHandlers key per TargetExtension attribute.
/// </summary>
[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
public class TargetExtensionAttribute : Attribute
{
    public readonly string Extension;
    public TargetExtensionAttribute(string extension) => Extension = extension;
}

public class ShellMenuItem
{
    public string Caption, Verb, HelpText;
}

public class ShellMenu : List<ShellMenuItem>
{
    public void AddItem(string caption, string verb, string helpText) =>
        Add(new ShellMenuItem { Caption = caption, Verb = verb, HelpText = helpText });
}

public class GetMenuitemsEventArgs : EventArgs
{
    public readonly ShellMenu Menu = new();
}

public class ExecuteItemEventArgs : EventArgs
{
    public ShellMenuItem MenuItem;
}

public abstract class ContextMenuExtension
{
    public string[] TargetFiles;
    public string TargetFolder;
    protected virtual bool OnInitialize() => true;
    protected abstract void OnGetMenuItems(GetMenuitemsEventArgs e);
    protected abstract bool OnExecuteMenuItem(ExecuteItemEventArgs e);

    // The host's calls.
    public bool Initialize(string folder, string[] files)
    {
        TargetFolder = folder;
        TargetFiles = files;
        return OnInitialize();
    }

    public ShellMenu GetMenuItems()
    {
        var e = new GetMenuitemsEventArgs();
        OnGetMenuItems(e);
        return e.Menu;
    }

    public bool ExecuteMenuItem(string verb) => OnExecuteMenuItem(new() { MenuItem = new() { Verb = verb } });

    public static void RegisterExtension(Type t) =>
        ForEachKey(t, key => Registry.ClassesRoot.CreateSubKey(key).SetValue("", t.GUID.ToString("B").ToUpper()));

    public static void UnRegisterExtension(Type t) => ForEachKey(t, key => Registry.ClassesRoot.DeleteSubKeyTree(key, false));

    private static void ForEachKey(Type t, Action<string> action)
    {
        foreach (TargetExtensionAttribute a in t.GetCustomAttributes(typeof(TargetExtensionAttribute), false))
            action(a.Extension + @"\shellex\ContextMenuHandlers\" + t.FullName);
    }
}

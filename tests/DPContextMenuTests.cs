/*
 * Tests DPContextMenu through the host calls of ContextMenuExtension, using settings under HKLM
 * Software\CalteLin that point it at a fresh temp directory and at /bin/sh. The constructor writes
 * a "share" script there that records its working directory, its name and its arguments in "out".
 * Dispose deletes the settings key, so each test starts without the previous test's values.
 */
using System.Reflection;
using System.Windows.Forms;
using caltelin;
using Microsoft.Win32;
using Xunit;

// /bin/sh runs the verb's script in WorkingDirectory, which records what it is given.
public class DPContextMenuTests : IDisposable
{
    private string _dir = Directory.CreateDirectory(Path.GetTempPath() + Guid.NewGuid()).FullName;
    private DPContextMenu _menu = new();
    private RegistryKey _settings = Registry.LocalMachine.CreateSubKey(@"Software\CalteLin");

    public DPContextMenuTests()
    {
        // Writing to tmp and then renaming means "out" only appears once it is complete, so the
        // polling in the share test never reads half a file.
        File.WriteAllText(_dir + "/share", "printf '%s\\n' \"$PWD\" $0 \"$@\" >tmp; mv tmp out");
        _settings.SetValue("WorkingDirectory", _dir);
        _settings.SetValue("Executable", "/bin/sh");
    }

    public void Dispose() => Registry.LocalMachine.DeleteSubKeyTree(@"Software\CalteLin", false);

    [Fact]
    public void OffersSendAndShareWithTheSettingsAndDeclinesAnEmptySelection()
    {
        Assert.True(_menu.Initialize(_dir, new string[0]));
        Assert.Equal(new[] { "Send with CalteLin message", "Share with CalteLin share" }, _menu.GetMenuItems().ConvertAll(i => i.Caption + " " + i.Verb));
        // An empty folder with no files is declined, even though the settings are present.
        Assert.False(_menu.Initialize("", new string[0]));
        // Dispose passes false to DeleteSubKeyTree, so the second call from xUnit does not throw
        // on the missing key.
        Dispose();
        _menu = new();
        _menu.Initialize("", new[] { "/a" });
        // Without the settings key, a valid selection still yields no items.
        Assert.Empty(_menu.GetMenuItems());
    }

    [Fact]
    public void ShareStartsTheProgramWithEachPathWhole()
    {
        _menu.Initialize(_dir, new[] { "/a b", "/c" });
        Assert.False(_menu.ExecuteMenuItem("open"));
        Assert.True(_menu.ExecuteMenuItem("share"));
        SpinWait.SpinUntil(() => File.Exists(_dir + "/out"), 9000);
        // The lines are $PWD, $0, then each argument. "/a b" arrives as one argument, and the
        // target folder comes after the files.
        Assert.Equal(new[] { _dir, "share", "/a b", "/c", _dir }, File.ReadAllLines(_dir + "/out"));
    }

    [Fact]
    public void DebugShowsTheCommandLineBeforeStarting()
    {
        _settings.SetValue("Debug", "True");
        string shown = null;
        // Runs on the first idle of the loop the message box starts. It unhooks itself so that it
        // handles only that box.
        void Close(object sender, EventArgs e)
        {
            Application.Idle -= Close;
            Form box = Application.OpenForms[0];
            // Mono keeps a MessageBox's text here.
            shown = box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box) + " " + File.Exists(_dir + "/out");
            box.Close();
        }
        Application.Idle += Close;
        // Reusing the share test checks that the program still runs, with the same arguments, once
        // the box is closed.
        ShareStartsTheProgramWithEachPathWhole();
        Assert.Equal("/bin/sh share \"/a b\" \"/c\" \"" + _dir + "\" False", shown);
    }

    [Fact]
    public void RegisterWritesTheHandlerKeysAndUnRegisterRemovesThem()
    {
        // Reads the default value of the handler key, or null when the key is missing.
        object Handler(string ext) => Registry.ClassesRoot.OpenSubKey(ext + @"\shellex\ContextMenuHandlers\caltelin.DPContextMenu")?.GetValue("");
        DPContextMenu.Register(typeof(DPContextMenu));
        // RegisterExtension writes the type's GUID in braces and upper case.
        Assert.Equal("{D2AFA67E-FA57-4456-84DE-B892EAB0F0F4}", Handler("*"));
        Assert.Equal(Handler("*"), Handler("Folder"));
        DPContextMenu.UnRegister(typeof(DPContextMenu));
        // This is null only if both the "*" and "Folder" keys were removed.
        Assert.Null(Handler("*") ?? Handler("Folder"));
    }
}

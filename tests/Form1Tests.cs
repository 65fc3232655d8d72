using System;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows.Forms;
using Network_Configrator;
using Xunit;

public class Form1Tests
{
    const string Description = "Stand-in printer";
    static readonly string Log = Path.GetTempFileName();

    static Form1Tests()
    {
        // The stand-in printer answers on port 161 of this machine; tests/App.config points the search here.
        UdpClient server = new UdpClient(161);
        // A background thread keeps the endless serve loop from holding the test process open.
        new Thread(() => PrinterStub.Serve(server, Description)) { IsBackground = true }.Start();
        // The colon separator is the Unix PATH form.
        Environment.SetEnvironmentVariable("PATH", TestsFolder() + ":" + Environment.GetEnvironmentVariable("PATH"));
        Environment.SetEnvironmentVariable("XDG_OPEN_LOG", Log);
    }

    /// <summary>
    /// CallerFilePath fills in this source file's compile-time path, so the folder is where the
    /// source sits, not the build output.
    /// </summary>
    static string TestsFolder([CallerFilePath] string path = "") => Path.GetDirectoryName(path);

    static Form1 Show()
    {
        Form1 form = new Form1();
        form.Show();
        return form;
    }

    // What the browser is asked to open by the action, or null when it is asked nothing.
    static string Browse(Action action)
    {
        File.Delete(Log);
        action();
        // Polls up to 30 times at 100 ms, about three seconds, so a null result always costs the
        // full wait.
        for (int i = 0; i < 30 && !(File.Exists(Log) && File.ReadAllText(Log).Length > 0); i++)
        {
            Thread.Sleep(100);
        }
        // Trim drops any trailing newline written with the address.
        return File.Exists(Log) ? File.ReadAllText(Log).Trim() : null;
    }

    [Fact]
    public void StartListsThePrinter()
    {
        using (Form1 form = Show())
        {
            ListBox list = (ListBox)form.Controls["LB_PrinterList"];
            // Showing the form alone runs the search; each entry is address, two spaces,
            // description.
            Assert.Equal(new[] { "127.0.0.1  " + Description }, list.Items.Cast<string>());
        }
    }

    [Fact]
    public void ResearchListsThePrinterAgain()
    {
        using (Form1 form = Show())
        {
            ListBox list = (ListBox)form.Controls["LB_PrinterList"];
            // The stale entry shows that research clears the list rather than appending.
            list.Items.Add("stale");
            Button research = (Button)form.Controls["BT_Research"];
            research.PerformClick();
            Assert.Equal(new[] { "127.0.0.1  " + Description }, list.Items.Cast<string>());
            Assert.True(research.Enabled);
        }
    }

    [Fact]
    public void SelectAndDoubleClickOpenTheSelectedMachine()
    {
        using (Form1 form = Show())
        {
            ListBox list = (ListBox)form.Controls["LB_PrinterList"];
            list.SelectedIndex = 0;
            Assert.Equal("http://127.0.0.1/", Browse(((Button)form.Controls["BT_Select"]).PerformClick));
            // OnDoubleClick is protected, so reflection raises DoubleClick without mouse input.
            MethodInfo doubleClick = typeof(Control).GetMethod("OnDoubleClick", BindingFlags.NonPublic | BindingFlags.Instance);
            Assert.Equal("http://127.0.0.1/", Browse(() => doubleClick.Invoke(list, new object[] { EventArgs.Empty })));
        }
    }

    [Fact]
    public void ConnectOpensTheTypedAddress()
    {
        using (Form1 form = Show())
        {
            form.Controls["TB_DirectAddress"].Text = "127.0.0.2";
            Assert.Equal("http://127.0.0.2/", Browse(((Button)form.Controls["BT_Connect"]).PerformClick));
        }
    }

    [Fact]
    public void NothingToOpenOpensNothing()
    {
        using (Form1 form = Show())
        {
            // A blank address with no list selection should give both buttons nothing to open.
            form.Controls["TB_DirectAddress"].Text = " ";
            Assert.Null(Browse(((Button)form.Controls["BT_Connect"]).PerformClick));
            Assert.Null(Browse(((Button)form.Controls["BT_Select"]).PerformClick));
        }
    }

    [Fact]
    public void ExitClosesTheWindow()
    {
        // No using block here, because IsDisposed is what shows that BT_Close closed the form.
        Form1 form = Show();
        ((Button)form.Controls["BT_Close"]).PerformClick();
        Assert.True(form.IsDisposed);
    }
}

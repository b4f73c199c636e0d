// The toolbar's jobs, through its own buttons and windows in the example host,
// against the mail servers that stubs/mail-servers starts on 127.0.0.1.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Mail;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace ToolbarTests
{
public class ToolbarTests : IDisposable
{
    static readonly string ConfigFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "QuabeBex", "BrowserEmail", "BrowserEmail.cfg");
    const string Maildir = "/home/mailuser/Maildir";
    const string NoSuchHost = "no-such-host.invalid";
    static readonly string[] Settings = { "127.0.0.1", "127.0.0.1", "mailuser", "mailpass", "jane@localhost", "Jane Doe" };

    ToolbarHost.ToolbarHost host;
    List<string> shown = new List<string>();

    public ToolbarTests()
    {
        // an empty mailbox
        foreach (string file in MailboxFiles())
        {
            // Every test starts with no messages, so counts passed to WaitForMessages are
            // absolute.
            File.Delete(file);
        }
    }

    public void Dispose()
    {
        // ToList copies the collection first, because disposing a form removes it from OpenForms
        // mid-loop.
        foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
        {
            form.Dispose();
        }
    }

    [Fact]
    public void ViewYourMailListsTheInbox()
    {
        // The body holds a dot-led line and header-like lines; the expected row shows they must
        // not replace the real sender or subject.
        Deliver("alice@localhost", "First one", "Line one\r\n.Line two\r\nFrom: carol@localhost\r\nSubject: Old one");
        Deliver("bob@localhost", "Second one", "Line one");
        Start(Settings);

        Click("View your mail");

        Assert.Empty(shown);
        // Each row is its first three columns joined by "|", e.g. "Unread|From:
        // alice@localhost|First one"; sorting makes the check independent of list order.
        var rows = Inbox().Items.Cast<ListViewItem>().Select(i => string.Join("|", i.SubItems.Cast<ListViewItem.ListViewSubItem>().Take(3).Select(s => s.Text)));
        Assert.Equal(new[] { "Unread|From: alice@localhost|First one", "Unread|From: bob@localhost|Second one" }, rows.OrderBy(r => r));

        // a hundred in all
        for (int i = 2; i < 100; i++)
        {
            new SmtpClient("127.0.0.1").Send(new MailMessage("alice@localhost", "mailuser@localhost", "More", "Line one"));
        }
        WaitForMessages(100);
        Click("View your mail");
        Assert.Equal(100, Inbox().Items.Count);
    }

    [Fact]
    public void ViewYourMailShowsWhyItCannotLogOn()
    {
        // A name under .invalid never resolves, so the POP3 server cannot be found.
        Start(NoSuchHost, "127.0.0.1", "mailuser", "mailpass", "mailuser@localhost", "Jane Doe");
        Click("View your mail");
        Assert.Equal(new[] { "Cannot find your mail server please verify spelling or Internet connection." }, shown);

        // shown keeps every box text across clicks, so it is emptied before the second case.
        shown.Clear();
        Start("127.0.0.1", "127.0.0.1", "mailuser", "wrong password", "mailuser@localhost", "Jane Doe");
        Click("View your mail");
        Assert.Equal(new[] { "Could not logon, verify your username/password for spelling." }, shown);
    }

    [Fact]
    public void ParseNumberOfMessagesIsZeroWithoutACount()
    {
        var toolbar = new EmailToolbar.EmailToolbar();

        // Null, empty and a reply with no count all give 0.
        Assert.Equal(0, toolbar.ParseNumberOfMessages(null));
        Assert.Equal(0, toolbar.ParseNumberOfMessages(""));
        Assert.Equal(0, toolbar.ParseNumberOfMessages("+OK"));
    }

    [Fact]
    public void SavedConfigurationIsUsedAtOnce()
    {
        Deliver("alice@localhost", "First one", "Line one");
        Start();

        Click("Setup Configuration");
        TextBox[] boxes = Find("Save Configuration").FindForm().Controls.OfType<TextBox>().ToArray();
        // With no saved file, each box holds a placeholder naming its setting.
        Assert.Equal(new[] { "No POP3 server set", "No SMTP server set", "No username set", "No password set", "No from address set", "No from name set" }, boxes.Select(b => b.Text));
        for (int i = 0; i < boxes.Length; i++)
        {
            boxes[i].Text = Settings[i];
        }
        Click("Save Configuration");

        Assert.Equal(new[] { "Configuration setting saved." }, shown);
        Assert.Equal(Settings, File.ReadAllLines(ConfigFile));
        // Saving also closes the configuration window.
        Assert.DoesNotContain(Application.OpenForms.Cast<Form>(), f => f.Controls.Cast<Control>().Any(c => c.Text == "Save Configuration"));
        Click("View your mail");
        // Only the save confirmation is in shown, so the new settings reached the toolbar without
        // restarting the host.
        Assert.Single(shown);
        Assert.Single(Inbox().Items);
    }

    [Fact]
    public void WriteAnEmailSendsItFromTheName()
    {
        Start(Settings);
        Write("mailuser@localhost", "Hello", "Line one\r\nLine two");
        Assert.Equal(new[] { "Message sent." }, shown);
        string message = File.ReadAllText(WaitForMessages(1)[0]);
        Assert.Contains("From: \"Jane Doe\" <jane@localhost>", message);
        Assert.Contains("Reply-To: jane@localhost", message);
        Assert.Contains("Subject: Hello", message);
        // The message file holds the CRLF body with plain LF line ends.
        Assert.Contains("\nLine one\nLine two", message);

        shown.Clear();
        Start("127.0.0.1", NoSuchHost, "mailuser", "mailpass", "mailuser@localhost", "Jane Doe");
        Write("mailuser@localhost", "Hello", "Line one");
        Write("mailuser", "Hello", "Line one");
        Assert.Equal(Enumerable.Repeat("Unable to send message; check your internet connection and SMTP Server spelling.", 2), shown);
        // Each failed send leaves its compose window open, so both remain.
        Assert.Equal(2, Application.OpenForms.Cast<Form>().Count(f => f.Text == "Write an email"));
    }

    [Fact]
    public void OpenAMessageAndDeleteIt()
    {
        Deliver("alice@localhost", "First one", "First line one\r\nFirst line two");
        Deliver("alice@localhost", "Second one", "Second line one\r\n.Second line two");
        Deliver("alice@localhost", "Third one", "Third line one\r\nThird line two");
        Start(Settings);
        Click("View your mail");

        Open("1");
        Assert.NotNull(Find("Reply to Message"));
        // Reads the private messages field by reflection; index 1 matches item name "1", the
        // second delivery, and the expected text keeps its leading dot.
        object messages = typeof(EmailToolbar.EmailToolbar).GetField("messages", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(host.Toolbar);
        Assert.Equal("Second line one\n.Second line two\n", messages.GetType().GetMethod("RetriveMessageBody").Invoke(messages, new object[] { 1 }));

        Click("Delete Message");
        Assert.Empty(shown);
        Assert.DoesNotContain(Application.OpenForms.Cast<Form>(), f => f.Text == "Message");
        // Both new and cur are read, so the check holds whether or not the server has moved the
        // files.
        string[] subjects = MailboxFiles().SelectMany(File.ReadAllLines).Where(l => l.StartsWith("Subject: ")).OrderBy(s => s).ToArray();
        Assert.Equal(new[] { "Subject: First one", "Subject: Third one" }, subjects);
        Assert.Equal(new[] { "First one", "Third one" }, Inbox().Items.Cast<ListViewItem>().Select(i => i.SubItems[2].Text).OrderBy(s => s));
    }

    [Fact]
    public void ReplyAnswersTheOpenMessage()
    {
        Deliver("mailuser@localhost", "First one", "First line one\r\nFirst line two");
        Deliver("bob@localhost", "Second one", "Second line one");
        Start(Settings);
        Click("View your mail");
        Open("0");

        Click("Reply to Message");
        TextBox[] boxes = Window("Reply to an email").Controls.OfType<TextBox>().ToArray();
        Assert.Equal("<mailuser@localhost>", boxes[0].Text);
        Assert.Equal("First one", boxes[1].Text);
        Assert.Equal("First line one\nFirst line two\n\n----------\n", boxes[2].Text.Replace("\r\n", "\n"));
        Click("Send Message");

        Assert.Equal(new[] { "Message sent." }, shown);
        // Two deliveries plus the reply make three files; only the reply contains the separator
        // line.
        string reply = WaitForMessages(3).Select(File.ReadAllText).Single(m => m.Contains("----------"));
        Assert.Contains("\nSubject: First one\n", reply);
    }

    // the toolbar in the example host, with these settings saved, or none and no folder for them
    void Start(params string[] settings)
    {
        string folder = Path.GetDirectoryName(ConfigFile);
        if (Directory.Exists(folder))
        {
            // Removing the whole folder ensures no configuration from an earlier test remains.
            Directory.Delete(folder, true);
        }
        if (settings.Length > 0)
        {
            Directory.CreateDirectory(folder);
            File.WriteAllLines(ConfigFile, settings);
        }
        // Earlier hosts stay open until Dispose, which is why Find and Window take the last match.
        host = new ToolbarHost.ToolbarHost();
        host.Show();
    }

    // the newest control with this text in any open window
    static Control Find(string text)
    {
        // OpenForms lists forms in the order they opened, so Last picks the most recent window's
        // control.
        return Application.OpenForms.Cast<Form>().SelectMany(All).Last(c => c.Text == text);
    }

    static IEnumerable<Control> All(Control parent)
    {
        // Depth-first flattening: each child comes before its own descendants.
        return parent.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(All(c)));
    }

    // clicks a button, closing each message box that it shows and keeping its text
    void Click(string text)
    {
        // A WinForms timer ticks on the UI thread; while a modal box runs its own message loop
        // inside PerformClick, the ticks still fire and close it.
        var timer = new System.Windows.Forms.Timer { Interval = 50 };
        timer.Tick += delegate
        {
            foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name.Contains("MessageBox")).ToList())
            {
                // The box text is taken from a private field of the box form, read by reflection.
                shown.Add((string)box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box));
                box.Close();
            }
        };
        timer.Start();
        ((Button)Find(text)).PerformClick();
        // PerformClick returns only after the handler and every box it showed have finished, so
        // stopping here loses no text.
        timer.Stop();
    }

    static ListView Inbox()
    {
        return (ListView)Window("Inbox").Controls[0];
    }

    // the newest open window with this title
    static Form Window(string text)
    {
        return Application.OpenForms.Cast<Form>().Last(f => f.Text == text);
    }

    // activates a message of the inbox, as a double-click does
    static void Open(string name)
    {
        ListView inbox = Inbox();
        inbox.Items[name].Selected = true;
        // ItemActivate is raised through the protected OnItemActivate, because a real double-click
        // cannot be simulated directly.
        typeof(ListView).GetMethod("OnItemActivate", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(inbox, new object[] { EventArgs.Empty });
    }

    void Write(string to, string subject, string body)
    {
        Click("Write an email");
        // The three boxes are taken in control order as To, Subject and Body.
        TextBox[] boxes = Window("Write an email").Controls.OfType<TextBox>().ToArray();
        boxes[0].Text = to;
        boxes[1].Text = subject;
        boxes[2].Text = body;
        Click("Send Message");
    }

    // sends a message through Postfix and waits until it is in the mailbox
    static void Deliver(string from, string subject, string body)
    {
        // Counting first lets the wait below target exactly one more file than before.
        int count = MailboxFiles().Length;
        new SmtpClient("127.0.0.1").Send(new MailMessage(from, "mailuser@localhost", subject, body));
        WaitForMessages(count + 1);
    }

    static string[] WaitForMessages(int count)
    {
        // At most 100 polls of 100 ms, about ten seconds, before giving up.
        for (int i = 0; i < 100 && MailboxFiles().Length < count; i++)
        {
            Thread.Sleep(100);
        }
        // The count must match exactly, so extra unexpected mail also fails the test.
        Assert.Equal(count, MailboxFiles().Length);
        return MailboxFiles();
    }

    static string[] MailboxFiles()
    {
        return new[] { "new", "cur" }.SelectMany(d => Directory.GetFiles(Path.Combine(Maildir, d))).ToArray();
    }
}
}

/*
 * Puts three buttons on a horizontal browser toolbar band: view mail, write an email and setup
 * configuration. Viewing mail clears the Messages cache and talks POP3 directly over a TcpClient
 * on port 110: greeting, USER, PASS, STAT, one RETR per message, then QUIT. Each message's headers
 * and body are parsed into Messages, and then an inbox window lists them. Activating a row sets
 * currentMessageId and opens a body window with delete and reply buttons. Sending goes through
 * SmtpClient. Server and account settings come from a six-line file read by LoadConfig and written
 * by saveConfigButton_Click. TO_ADDRESS and SUBJECT are shared between retrieval, reply and the
 * compose window.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using System.IO;
using System.Net.Mail;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using BandObjectsLib;

namespace EmailToolbar
{
/// <summary>
/// The attribute values give the band its caption, style flags and help text, and the Guid fixes
/// the COM class identity under which the band is registered.
/// </summary>
[BandObject("Email Toolbar", BandObjectStyle.Horizontal | BandObjectStyle.ExplorerToolbar | BandObjectStyle.Standard, HelpText = "Check email from your browser.")]
[GuidAttribute("AE07101B-46D4-4a98-AF68-0333EA26E113")]
public class EmailToolbar : BandObject
{
    /// <summary>
    /// Win32 imports: AllocConsole gives the process a console, GetConsoleWindow returns that
    /// console's window handle, and ShowWindow sets a window's show state from nCmdShow.
    /// </summary>
    [DllImport("kernel32.dll")]
    public static extern bool AllocConsole();

    [DllImport("kernel32.dll")]
    public static extern IntPtr GetConsoleWindow();

    [DllImport("user32.dll")]
    public static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

    /// <summary>
    /// Starting colours for the three toolbar buttons; the instance fields below copy them, and
    /// each Build*Button method reads the instance fields at the moment the button is created.
    /// </summary>
    private static readonly System.Drawing.Color defaultButtonsBackgroundColor = System.Drawing.Color.Blue;
    private static readonly System.Drawing.Color defaultButtonsTextColor = System.Drawing.Color.White;
    System.Drawing.Color buttonsBackgroundColor = defaultButtonsBackgroundColor;
    System.Drawing.Color buttonsTextColor = defaultButtonsTextColor;

    private Button viewMailButton;
    private Button writeAnEmailButton;
    private Button setupConfigButton;
    private System.ComponentModel.Container components;

    /// <summary>
    /// Cache of the messages fetched by the last CheckEmail; the inbox list, item activation and
    /// reply all read from it by zero-based index.
    /// </summary>
    Messages messages;

    /// <summary>
    /// Compose window controls, recreated by every OpenNewMessage call; sendMessageButton_Click
    /// reads them, so they always refer to the most recently opened compose window.
    /// </summary>
    private TextBox messageBodyBox;
    private Form replyMessageWindow;
    private TextBox toBox;
    private TextBox subjectBox;

    /// <summary>
    /// Configuration window controls, recreated by OpenConfigWindow; saveConfigButton_Click reads
    /// their text.
    /// </summary>
    private Form configWindow;
    private TextBox POP3ServerBox;
    private TextBox SMTPServerBox;
    private TextBox userNameBox;
    private TextBox passwordBox;
    private TextBox fromAddressBox;
    private TextBox fromNameBox;

    /// <summary>
    /// CheckEmail reallocates this with numberOfMessages + 1 slots so that slot i can hold the
    /// stored id for POP3 message number i; slot 0 stays 0. For example, 3 messages give a 4-slot
    /// array whose slots 1 to 3 hold ids 1, 2 and 3.
    /// </summary>
    int[] currentMessages = new int[100];
    /// <summary>
    /// Zero-based row index of the message last activated in the inbox. Reply uses it as a Messages
    /// index, and delete adds 1 to turn it into a POP3 message number.
    /// </summary>
    int currentMessageId = 0;

    /// <summary>
    /// Placeholder text stays in these until LoadConfig finds the configuration file. TO_ADDRESS
    /// and SUBJECT are also overwritten during retrieval and reply, and they prefill the compose
    /// window.
    /// </summary>
    private string POP3_SERVER = "No POP3 server set";
    private string SMTP_SERVER = "No SMTP server set";
    private string USER_NAME = "No username set";
    private string PASSWORD = "No password set";
    private string TO_ADDRESS = "No to address set";
    private string SUBJECT = "No subject";
    private string NEW_MESSAGE_BODY = "No message body";
    private string REPLY_MESSAGE_BODY = "No message body";
    private string FROM_ADDRESS = "No from address set";
    private string FROM_NAME = "No from name set";
    /// <summary>
    /// The settings file lives in nested folders under the user's roaming application data folder;
    /// saveConfigButton_Click creates the folders before writing.
    /// </summary>
    private string CONFIG_FILE = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "QuabeBex", "BrowserEmail", "BrowserEmail.cfg");

    /// <summary>
    /// Kept as fields so DeleteMessageButton_Click and OpenNewMessage can close the list and
    /// message windows that are currently open.
    /// </summary>
    private Form messageBodyWindow;
    private Form mailListWindow;

    // Constructor
    public EmailToolbar()
    {
        // Create Message Reader
        messages = new Messages();
        // InitializeComponent ends by calling LoadConfig, so saved settings are in place as soon
        // as the band is constructed.
        InitializeComponent();
    }

    // Dispose resources.
    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            if (components != null)
            {
                components.Dispose();
            }
        }
        base.Dispose(disposing);
    }

    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
        SetAutoSizeMode(AutoSizeMode.GrowAndShrink);
        this.ResizeRedraw = true;
        SuspendLayout();
        //
        // BrowserEmail
        //
        this.Name = "BrowserEmail";
        this.Size = new System.Drawing.Size(400, 24);
        this.MinSize = new System.Drawing.Size(400, 24);
        this.Title = "BrowserEmail";
        this.Load += new EventHandler(EmailToolbar_Load);

        //
        // Create Buttons
        //

        BuildViewMailButton();
        BuildWriteAnEmailButton();
        BuildSetupConfigButton();

        RegisterButtons();

        ResumeLayout(true);

        LoadConfig();
    }

    /// <summary>
    /// Builds a new inbox window on every call: a details-view ListView with ReadStatus, From and
    /// Subject columns and one row per cached message. Every row's first column reads "Unread".
    /// </summary>
    private void OpenMailList()
    {
        mailListWindow = new Form();

        mailListWindow.Size = new System.Drawing.Size(810, 710);
        mailListWindow.Text = "Inbox";
        ListView mailListView = new ListView();
        mailListView.Size = new System.Drawing.Size(800, 700);
        mailListView.View = View.List;
        mailListView.LabelEdit = false;
        mailListView.AllowColumnReorder = true;
        mailListView.CheckBoxes = true;
        mailListView.FullRowSelect = true;
        mailListView.GridLines = true;
        mailListView.Sorting = SortOrder.Ascending;
        // This later assignment overrides the List view set above, so the control shows as a
        // details grid with headers.
        mailListView.View = View.Details;
        mailListView.ItemActivate += new System.EventHandler(this.mailListView_ItemActivate);

        ColumnHeader readStatusHeader = new ColumnHeader();
        readStatusHeader.Text = "ReadStatus";
        readStatusHeader.Width = 100;
        ColumnHeader fromHeader = new ColumnHeader();
        fromHeader.Text = "From";
        fromHeader.Width = 250;
        ColumnHeader subjectHeader = new ColumnHeader();
        subjectHeader.Text = "Subject";
        subjectHeader.Width = 500;

        //Add the columns.
        mailListView.Columns.AddRange(new ColumnHeader[] { readStatusHeader, 
                                                   fromHeader, subjectHeader});

        // set default fillers for each mail
        string author = "Unknown Author";
        string subject = "Unknown Subject";
        string messageBody = "No message";

        // loop through results one by one
        for (int messageId = 0; messageId < messages.MessageCount; messageId++)
        {
            // read message fields
            author = messages.RetriveMessageAuthor(messageId);
            subject = messages.RetriveMessageSubject(messageId);
            messageBody = messages.RetriveMessageBody(messageId);

            ListViewItem listViewItem = new ListViewItem("Unread");
            // The row's Name carries the message's zero-based cache index as text;
            // mailListView_ItemActivate parses it back to find the message.
            listViewItem.Name = messageId.ToString();
            listViewItem.SubItems.Add(author);
            listViewItem.SubItems.Add(subject);
            // The body is added as a fourth subitem, beyond the three column headers.
            listViewItem.SubItems.Add(messageBody);

            mailListView.Items.Add(listViewItem);
        }

        mailListWindow.Controls.Add(mailListView);
        mailListWindow.Show();
    }

    /// <summary>
    /// Fetches every message from the POP3 server into the cache and returns the count that STAT
    /// reported. On a failed connect or login it shows a message box and returns 0. As a side
    /// effect TO_ADDRESS, SUBJECT and REPLY_MESSAGE_BODY end up holding values from the last
    /// message read.
    /// </summary>
    private int CheckEmail()
    {
        // logon to pop server
        TcpClient tcpClient = new TcpClient();

        int numberOfMessages = 0;
        string response = null;

        try
        {
            // Port 110 is the standard plain-text POP3 port; the server name is whatever
            // LoadConfig read.
            tcpClient.Connect(POP3_SERVER, 110);
        }
        catch (Exception)
        {
            MessageBox.Show("Cannot find your mail server please verify spelling or Internet connection.");
            return 0;
        }

        StreamReader streamReader = new StreamReader(tcpClient.GetStream());
        StreamWriter streamWriter = new StreamWriter(tcpClient.GetStream());
        streamWriter.AutoFlush = true;

        // The server greeting is read and discarded. Each command below is followed by exactly one
        // ReadLine so that replies stay in step with commands.
        response = streamReader.ReadLine();

        streamWriter.WriteLine("USER " + USER_NAME);
        response = streamReader.ReadLine();

        streamWriter.WriteLine("PASS " + PASSWORD);
        response = streamReader.ReadLine();

        // Only the reply to PASS is checked; a login error usually surfaces here because the
        // server rejects the USER or PASS step.
        if (!response.StartsWith("+OK"))
        {
            MessageBox.Show("Could not logon, verify your username/password for spelling.");
            return 0;
        }

        streamWriter.WriteLine("STAT");
        response = streamReader.ReadLine();

        // A STAT reply such as "+OK 3 1200" yields 3, the second space-separated token.
        numberOfMessages = ParseNumberOfMessages(response);
        currentMessages = new int[numberOfMessages + 1];

        // loop through messages one by one
        for (int i = 1; i <= numberOfMessages; i++)
        {
            // RETR's "+OK" status line goes into response. The next line is taken to be the
            // Return-Path header with its prefix stripped; if that line is some other header,
            // Replace leaves it unchanged.
            streamWriter.WriteLine("RETR " + i);
            response = streamReader.ReadLine();

            string toReturnAddress = streamReader.ReadLine().Replace("Return-Path: ", "");
            TO_ADDRESS = toReturnAddress;

            // set default fillers for each mail
            string author = "Unknown";
            string subject = "Unknown";
            string messageBody = "No message body";

            bool messageBodyReady = false;
            bool messageIncludesMessageBody = false;
            int textLineCount = 0;

            // read mail from server
            StringBuilder messageLines = new StringBuilder();

            // A POP3 multi-line reply ends with a line holding only ".". The status line in
            // response is never ".", so the loop always runs at least once.
            while (response != ".")
            {
                response = streamReader.ReadLine();

                messageLines.AppendLine(response);

                // Headers are recognised only before the first blank line, which separates headers
                // from body, so body lines that look like headers are ignored.
                if (!messageBodyReady && response.StartsWith("Return-Path: "))
                {
                    TO_ADDRESS = response.Substring("Return-Path: ".Length);
                }
                if (!messageBodyReady && response.StartsWith("From: "))
                {
                    // The author keeps the whole line, including its "From: " prefix.
                    author = response;
                }
                if (!messageBodyReady && response.StartsWith("Subject: "))
                {
                    subject = response.Substring("Subject: ".Length);
                    SUBJECT = subject;
                }

                // The first empty line switches into body mode and stays switched for the rest of
                // the message.
                if (response.CompareTo("") == 0)
                {
                    messageBodyReady = true;
                }

                if (messageBodyReady && response != ".")
                {
                    if (textLineCount > 0)
                    {
                        messageBody = messageBody + (response.StartsWith("..") ? response.Substring(1) : response) + "\n";
                    }
                    else
                    {
                        messageBody = "";
                    }
                    textLineCount++;
                }
            }

            REPLY_MESSAGE_BODY = messageBody;

            // StoreMessage returns the 1-based running count, so the i-th message retrieved here
            // is stored at cache index i - 1.
            int messageId = messages.StoreMessage(toReturnAddress, author, subject, messageBody);
            currentMessages[i] = messageId;
        }

        // QUIT ends the session; the one reply line is read and discarded.
        streamWriter.WriteLine("QUIT");
        response = streamReader.ReadLine();

        return numberOfMessages;
    }

    /// <summary>
    /// Reads the message count from a STAT reply by splitting on spaces and parsing the second
    /// token. Null, empty or "\n" input gives 0, as does a reply with fewer than two tokens. A
    /// second token that is not an integer makes int.Parse throw FormatException.
    /// </summary>
    public int ParseNumberOfMessages(string response)
    {
        if (response != null && response.Length > 0 && !response.Equals("\n"))
        {
            char[] delimiterChars = { ' ' };

            string[] parseString = response.Split(delimiterChars);

            int numberOfMessages;

            if (parseString.Length >= 2)
            {
                numberOfMessages = int.Parse(parseString[1]);
            }
            else
            {
                numberOfMessages = 0;
            }
            return numberOfMessages;
        }
        return 0;
    }

    /// <summary>
    /// Builds and sends one plain message through the configured SMTP host. An exception from
    /// address parsing or from Send shows a message box and returns false, which makes
    /// sendMessageButton_Click keep the compose window open.
    /// </summary>
    private bool SendEmail(string address, string subject, string messageBody)
    {
        SmtpClient sender = new SmtpClient();
        sender.Host = SMTP_SERVER;

        try
        {
            // Create the 3 addresses
            MailAddress from = new MailAddress(FROM_ADDRESS);
            // The bare from address is used for the constructor and ReplyTo, and then From is
            // replaced with this version that carries the display name.
            MailAddress fromName = new MailAddress(FROM_ADDRESS, FROM_NAME);
            MailAddress to = new MailAddress(address);

            MailMessage email = new MailMessage(from, to);
            email.Subject = subject;
            email.Body = messageBody; 
            email.ReplyTo = from;
            email.From=fromName;

            sender.Send(email);
        }
        catch (Exception)
        {
            MessageBox.Show("Unable to send message; check your internet connection and SMTP Server spelling.");
            return false;
        }
        return true;
    }

    /// <summary>
    /// Activation implies a selected row, so SelectedItems[0] is the activated message. Its Name
    /// holds the cache index, which is also stored for later delete and reply.
    /// </summary>
    private void mailListView_ItemActivate(object sender, EventArgs e)
    {
        ListView mailListView = (ListView)sender;
        ListViewItem item = mailListView.SelectedItems[0];
        currentMessageId = int.Parse(item.Name);
        OpenMessageBody(messages.RetriveMessageBody(currentMessageId));
    }

    /// <summary>
    /// The cache has to be cleared before CheckEmail so stored indexes start again at 0 and match
    /// the new POP3 numbering. The list opens even when CheckEmail returned 0, in which case it
    /// shows no rows.
    /// </summary>
    private void ViewMailButton_Click(object sender, EventArgs e)
    {
        // clear all prior messsages
        messages.ClearMessageCache();

        // check email
        CheckEmail();

        // list email
        OpenMailList();
    }

    /// <summary>
    /// Shows one message in a new window with a WebBrowser below a row of delete and reply buttons.
    /// Each button relies on currentMessageId, which the caller has already set.
    /// </summary>
    private void OpenMessageBody(string messageBody)
    {
        // open message window
        messageBodyWindow = new Form();
        messageBodyWindow.Size = new System.Drawing.Size(810, 710);
        messageBodyWindow.Text = "Message";

        // add message browser to message window
        WebBrowser webBrowser = new WebBrowser();
        // The 30-pixel offset leaves room for the buttons along the top edge.
        webBrowser.Top = 30;
        webBrowser.MinimumSize = new System.Drawing.Size(800, 700);
        // HTML-encoding the body makes any markup in the message appear as literal text rather
        // than render.
        webBrowser.DocumentText = System.Net.WebUtility.HtmlEncode(messageBody);

        // create button for deleting message
        Button deleteMessageButton = new Button();
        deleteMessageButton.AutoSize = true;
        deleteMessageButton.TabIndex = 1;
        deleteMessageButton.Text = "Delete Message";
        deleteMessageButton.Click += new System.EventHandler(this.DeleteMessageButton_Click);

        // create button for replying to a message
        Button replyMessageButton = new Button();
        replyMessageButton.AutoSize = true;
        replyMessageButton.TabIndex = 2;
        // Places the reply button 20 pixels to the right of the delete button.
        replyMessageButton.Left = deleteMessageButton.Right + 20;
        replyMessageButton.Text = "Reply to Message";
        replyMessageButton.Click += new System.EventHandler(this.ReplyMessageButton_Click);

        messageBodyWindow.Controls.Add(deleteMessageButton);
        messageBodyWindow.Controls.Add(replyMessageButton);
        messageBodyWindow.Controls.Add(webBrowser);

        messageBodyWindow.Show();
    }

    /// <summary>
    /// Creates the first toolbar button; the colours come from the instance fields as they stand at
    /// this point.
    /// </summary>
    private void BuildViewMailButton()
    {
        viewMailButton = new Button();
        viewMailButton.Anchor = AnchorStyles.Left;
        viewMailButton.BackColor = buttonsBackgroundColor;
        viewMailButton.ForeColor = buttonsTextColor;
        viewMailButton.Name = "viewMailButton";
        viewMailButton.Size = new System.Drawing.Size(100, 24);
        viewMailButton.TabIndex = 0;

        viewMailButton.Text = "View your mail";
        viewMailButton.Click += new System.EventHandler(this.ViewMailButton_Click);
    }

    /// <summary>
    /// Deletes the open message on the server through a new POP3 session, then reruns the view-mail
    /// flow to refetch and relist the inbox. The list window is closed before connecting, so it is
    /// already gone if the connect or login fails.
    /// </summary>
    private void DeleteMessageButton_Click(object sender, EventArgs e)
    {
        // close mail list
        mailListWindow.Close();

        // logon to pop server
        TcpClient tcpClient = new TcpClient();
        string response = null;

        try
        {
            tcpClient.Connect(POP3_SERVER, 110);
        }
        catch (Exception)
        {
            MessageBox.Show("Cannot find your mail server please verify spelling or Internet connection.");
            return;
        }

        StreamReader streamReader = new StreamReader(tcpClient.GetStream());
        StreamWriter streamWriter = new StreamWriter(tcpClient.GetStream());
        streamWriter.AutoFlush = true;

        response = streamReader.ReadLine();

        streamWriter.WriteLine("USER " + USER_NAME);
        response = streamReader.ReadLine();

        streamWriter.WriteLine("PASS " + PASSWORD);
        response = streamReader.ReadLine();

        if (!response.StartsWith("+OK"))
        {
            MessageBox.Show("Could not logon, verify your username/password for spelling.");
            return;
        }

        // delete message
        streamWriter.WriteLine("DELE " + (currentMessageId+1));
        response = streamReader.ReadLine();

        // close the message window
        messageBodyWindow.Close();

        // POP3 servers carry out DELE marks when the session ends with QUIT; dropping the
        // connection without QUIT would leave the message in place.
        streamWriter.WriteLine("QUIT");
        response = streamReader.ReadLine();
        tcpClient.Close();

        ViewMailButton_Click(this,new EventArgs());
    }

    /// <summary>
    /// Opens a compose window. A null argument means a new message; any other value means a reply,
    /// which closes the open message window and puts the text in the body box. The To and Subject
    /// boxes are always prefilled from TO_ADDRESS and SUBJECT. After a mail check without a reply,
    /// those hold the last retrieved message's values.
    /// </summary>
    private void OpenNewMessage(string priorMessageBody)
    {
        replyMessageWindow = new Form();
        replyMessageWindow.Size = new System.Drawing.Size(820, 720);

        Label toLabel = new Label();
        toLabel.Text = "TO: ";
        toLabel.Top = 30;
        
        toBox = new TextBox();
        toBox.Top = 30;
        toBox.Left = toLabel.Right;
        toBox.Text = TO_ADDRESS;
        toBox.MinimumSize = new System.Drawing.Size(700, 20);
        toBox.TabStop = true;
        toBox.TabIndex = 1;

        Label subjectLabel = new Label();
        subjectLabel.Text = "SUBJECT: ";
        subjectLabel.Top = toLabel.Bottom + 10;

        subjectBox = new TextBox();
        subjectBox.Top = toBox.Bottom + 10;
        subjectBox.Left = subjectLabel.Right;
        subjectBox.Text = SUBJECT;
        subjectBox.MinimumSize = new System.Drawing.Size(700, 20);
        subjectBox.TabStop = true;
        subjectBox.TabIndex = 2;

        messageBodyBox = new TextBox();
        messageBodyBox.Multiline = true;
        messageBodyBox.Top = subjectBox.Bottom + 10;
        messageBodyBox.MinimumSize = new System.Drawing.Size(800, 700);
        messageBodyBox.TabStop = true;
        messageBodyBox.TabIndex = 3;

        if (priorMessageBody != null)
        {
            // Reached only from ReplyMessageButton_Click, which is wired inside the message
            // window, so messageBodyWindow is set here.
            messageBodyWindow.Close();
            replyMessageWindow.Text = "Reply to an email";
            messageBodyBox.Text = priorMessageBody;
        }
        else
        {
            replyMessageWindow.Text = "Write an email";
        }

        Button sendMessageButton = new Button();
        sendMessageButton.AutoSize = true;
        sendMessageButton.TabIndex = 1;
        sendMessageButton.Text = "Send Message";
        sendMessageButton.Click += new System.EventHandler(this.sendMessageButton_Click);

        replyMessageWindow.Controls.Add(sendMessageButton);
        replyMessageWindow.Controls.Add(toLabel);
        replyMessageWindow.Controls.Add(toBox);
        replyMessageWindow.Controls.Add(subjectLabel);
        replyMessageWindow.Controls.Add(subjectBox);
        replyMessageWindow.Controls.Add(messageBodyBox);

        replyMessageWindow.Show();
    }

    /// <summary>
    /// Sends what the compose boxes hold. The window closes only after SendEmail reports success,
    /// so a failed send leaves the text for another try.
    /// </summary>
    private void sendMessageButton_Click(object sender, EventArgs e)
    {
        NEW_MESSAGE_BODY = messageBodyBox.Text;
        // keep the message open when it was not sent
        if (!SendEmail(toBox.Text, subjectBox.Text, messageBodyBox.Text))
        {
            return;
        }
        MessageBox.Show("Message sent.");
        replyMessageWindow.Close();
    }

    /// <summary>
    /// Reloads the open message's return address, subject and body from the cache so the compose
    /// window targets that message and not the last one fetched. The separator is appended after
    /// the old body, for example "Hi\n" becomes "Hi\n\n----------\n".
    /// </summary>
    private void ReplyMessageButton_Click(object sender, EventArgs e)
    {
        // answer the message that is open
        TO_ADDRESS = messages.RetriveMessageReturnAddress(currentMessageId);
        SUBJECT = messages.RetriveMessageSubject(currentMessageId);
        REPLY_MESSAGE_BODY = messages.RetriveMessageBody(currentMessageId);
        OpenNewMessage(REPLY_MESSAGE_BODY + "\n----------\n");
    }

    /// <summary>
    /// Positioned at viewMailButton.Right, so BuildViewMailButton must run first.
    /// </summary>
    private void BuildWriteAnEmailButton()
    {
        writeAnEmailButton = new Button();
        writeAnEmailButton.Left = viewMailButton.Right;
        writeAnEmailButton.BackColor = buttonsBackgroundColor;
        writeAnEmailButton.ForeColor = buttonsTextColor;
        writeAnEmailButton.Name = "WriteAnEmail";
        writeAnEmailButton.Size = new System.Drawing.Size(100, 24);
        writeAnEmailButton.TabIndex = 1;

        writeAnEmailButton.Text = "Write an email";
        writeAnEmailButton.Click += new System.EventHandler(this.WriteAnEmail);
    }

    /// <summary>
    /// Passing null selects the new-message path in OpenNewMessage.
    /// </summary>
    private void WriteAnEmail(object sender, EventArgs e)
    {
        OpenNewMessage(null);
    }

    private void SetupConfigButton_Click(object sender, EventArgs e)
    {
        OpenConfigWindow();
    }

    /// <summary>
    /// Reads the settings file line by line into a list and assigns the first six entries in the
    /// same order saveConfigButton_Click writes them. The loop also adds the final null from
    /// ReadLine. With only five lines, entry 5 is that null and its ToString call throws; with
    /// fewer, the indexer throws. A missing file leaves every field as it was.
    /// </summary>
    private void LoadConfig()
    {
        // keep the defaults until a configuration has been saved
        if (!File.Exists(CONFIG_FILE))
        {
            return;
        }

        StreamReader file = new StreamReader(CONFIG_FILE);

        System.Collections.ArrayList settings = new System.Collections.ArrayList();

        // read setting from cfg file
        string line = "";

        // loop through the lines of text
        while (line != null)
        {
            // read text line into variable
            line = file.ReadLine();
            settings.Add(line);
        }

        // close file and set global variables
        file.Close();

        POP3_SERVER = settings[0].ToString();
        SMTP_SERVER = settings[1].ToString();
        USER_NAME = settings[2].ToString();
        PASSWORD = settings[3].ToString();
        FROM_ADDRESS = settings[4].ToString();
        FROM_NAME = settings[5].ToString();
    }

    /// <summary>
    /// Writes the six box values, one per line, in the order LoadConfig reads them. It creates the
    /// folder first, then reloads so the fields match the file, and finally closes the config
    /// window.
    /// </summary>
    private void saveConfigButton_Click(object sender, EventArgs e)
    {
        // collect the data
        System.Collections.ArrayList settings = new System.Collections.ArrayList();

        settings.Add(POP3ServerBox.Text);
        settings.Add(SMTPServerBox.Text);
        settings.Add(userNameBox.Text);
        settings.Add(passwordBox.Text);
        settings.Add(fromAddressBox.Text);
        settings.Add(fromNameBox.Text);

        Directory.CreateDirectory(Path.GetDirectoryName(CONFIG_FILE));
        StreamWriter file = new StreamWriter(CONFIG_FILE);

        file.WriteLine(settings[0].ToString());
        file.WriteLine(settings[1].ToString());
        file.WriteLine(settings[2].ToString());
        file.WriteLine(settings[3].ToString());
        file.WriteLine(settings[4].ToString());
        file.WriteLine(settings[5].ToString());

        file.Close();
        LoadConfig();
        MessageBox.Show("Configuration setting saved.");
        configWindow.Close();
    }

    /// <summary>
    /// Reloads the file first so the boxes show what is saved on disk. Each row is placed 10 pixels
    /// below the bottom of the label above it.
    /// </summary>
    private void OpenConfigWindow()
    {
        LoadConfig();
        
        configWindow = new Form();
        configWindow.Size = new System.Drawing.Size(820, 720);

        Button saveConfigButton = new Button();
        saveConfigButton.AutoSize = true;
        saveConfigButton.TabIndex = 1;
        saveConfigButton.Text = "Save Configuration";
        saveConfigButton.Click += new System.EventHandler(this.saveConfigButton_Click);

        Label pop3ServerLabel = new Label();
        pop3ServerLabel.Text = "POP3 SERVER: ";
        pop3ServerLabel.Top = 30;
        
        POP3ServerBox = new TextBox();
        POP3ServerBox.Top = 30;
        POP3ServerBox.Left = pop3ServerLabel.Right;
        POP3ServerBox.Text = POP3_SERVER;
        POP3ServerBox.MinimumSize = new System.Drawing.Size(700, 20);
        POP3ServerBox.TabStop = true;
        POP3ServerBox.TabIndex = 2;

        Label smtpServerLabel = new Label();
        smtpServerLabel.Text = "SMTP SERVER: ";
        smtpServerLabel.Top = pop3ServerLabel.Bottom + 10;

        SMTPServerBox = new TextBox();
        SMTPServerBox.Top = pop3ServerLabel.Bottom + 10;
        SMTPServerBox.Left = smtpServerLabel.Right;
        SMTPServerBox.Text = SMTP_SERVER;
        SMTPServerBox.MinimumSize = new System.Drawing.Size(700, 20);
        SMTPServerBox.TabStop = true;
        SMTPServerBox.TabIndex = 3;

        Label userNameLabel = new Label();
        userNameLabel.Text = "USER NAME: ";
        userNameLabel.Top = smtpServerLabel.Bottom + 10;
        
        userNameBox = new TextBox();
        userNameBox.Top = smtpServerLabel.Bottom + 10;
        userNameBox.Left = userNameLabel.Right;
        userNameBox.Text = USER_NAME;
        userNameBox.MinimumSize = new System.Drawing.Size(700, 20);
        userNameBox.TabStop = true;
        userNameBox.TabIndex = 4;

        Label passwordLabel = new Label();
        passwordLabel.Text = "PASSWORD: ";
        passwordLabel.Top = userNameLabel.Bottom + 10;
        
        passwordBox = new TextBox();
        // The password box masks its text with the system password character.
        passwordBox.UseSystemPasswordChar = true;
        passwordBox.Top = userNameLabel.Bottom + 10;
        passwordBox.Left = passwordLabel.Right;
        passwordBox.Text = PASSWORD;
        passwordBox.MinimumSize = new System.Drawing.Size(700, 20);
        passwordBox.TabStop = true;
        passwordBox.TabIndex = 5;

        Label fromAddressLabel = new Label();
        fromAddressLabel.Text = "FROM ADDRESS: ";
        fromAddressLabel.Top = passwordLabel.Bottom + 10;
 
        fromAddressBox = new TextBox();
        fromAddressBox.Top = passwordLabel.Bottom + 10;
        fromAddressBox.Left = fromAddressLabel.Right;
        fromAddressBox.Text = FROM_ADDRESS;
        fromAddressBox.MinimumSize = new System.Drawing.Size(700, 20);
        fromAddressBox.TabStop = true;
        fromAddressBox.TabIndex = 6;

        Label fromNameLabel = new Label();
        fromNameLabel.Text = "FROM NAME: ";
        fromNameLabel.Top = fromAddressLabel.Bottom + 10;
 
        fromNameBox = new TextBox();
        fromNameBox.Top = fromAddressLabel.Bottom + 10;
        fromNameBox.Left = fromNameLabel.Right;
        fromNameBox.Text = FROM_NAME;
        fromNameBox.MinimumSize = new System.Drawing.Size(700, 20);
        fromNameBox.TabStop = true;
        fromNameBox.TabIndex = 7;

        // Fixed informational text shown below the settings rows.
        Label messageLabel = new Label();
        messageLabel.Top = fromNameLabel.Bottom + 10;
        messageLabel.Text = "This program maybe used freely by anyone, but I reserve all rights to it. " +
            "\nFor more information on this program or upgrades periodically check the products listed at http://quabebex.example/ " +
            "\nIf you like this program please send a donation to donations@quabebex.example using PayPal http://paypal.com/ " +
            "\nIf I receive a lot of donations I will create version two which will have many enhancements. \n";
        messageLabel.Size = new System.Drawing.Size(700, 200);

        configWindow.Controls.Add(saveConfigButton);

        configWindow.Controls.Add(pop3ServerLabel);
        configWindow.Controls.Add(POP3ServerBox);
        configWindow.Controls.Add(smtpServerLabel);
        configWindow.Controls.Add(SMTPServerBox);
        configWindow.Controls.Add(userNameLabel);
        configWindow.Controls.Add(userNameBox);
        configWindow.Controls.Add(passwordLabel);
        configWindow.Controls.Add(passwordBox);
        configWindow.Controls.Add(fromAddressLabel);
        configWindow.Controls.Add(fromAddressBox);
        configWindow.Controls.Add(fromNameLabel);
        configWindow.Controls.Add(fromNameBox);
        configWindow.Controls.Add(messageLabel);

        configWindow.Show();
    }

    /// <summary>
    /// Positioned at writeAnEmailButton.Right, so it has to be built after the write button.
    /// </summary>
    private void BuildSetupConfigButton()
    {
        setupConfigButton = new Button();
        setupConfigButton.Left = writeAnEmailButton.Right;
        setupConfigButton.BackColor = buttonsBackgroundColor;
        setupConfigButton.ForeColor = buttonsTextColor;
        setupConfigButton.Name = "setupPerferencesButton";
        setupConfigButton.Size = new System.Drawing.Size(150, 24);
        setupConfigButton.TabIndex = 2;

        setupConfigButton.Text = "Setup Configuration";
        setupConfigButton.Click += new System.EventHandler(this.SetupConfigButton_Click);
    }

    /// <summary>
    /// Adds the three buttons to the band's controls and lays them out.
    /// </summary>
    private void RegisterButtons()
    {
        Controls.AddRange(new Control[] { viewMailButton, writeAnEmailButton, setupConfigButton });
        PerformLayout();
    }

    /// <summary>
    /// Setting these fields does not touch buttons that already exist; only a button built
    /// afterwards would read the new values.
    /// </summary>
    private void EmailToolbar_Load(object sender, EventArgs e)
    {
        buttonsBackgroundColor = System.Drawing.Color.Blue;
        buttonsTextColor = System.Drawing.Color.White;
    }
}

/// <summary>
/// Cache of fetched messages kept in parallel lists, where position i in each list belongs to the
/// i-th stored message. StoreMessage returns the 1-based count, while every Retrive method takes
/// the zero-based position. For example, the first message stored returns 1 and is read back with
/// index 0.
/// </summary>
class Messages
{
    private int messageCount;
    System.Collections.ArrayList messageId;
    System.Collections.ArrayList messageReturnAddress;
    System.Collections.ArrayList messageAuthor;
    System.Collections.ArrayList messageSubject;
    System.Collections.ArrayList messageBody;

    public Messages()
    {
        messageCount = 0;
        messageId = new System.Collections.ArrayList();
        messageReturnAddress = new System.Collections.ArrayList();
        messageAuthor = new System.Collections.ArrayList();
        messageSubject = new System.Collections.ArrayList();
        messageBody = new System.Collections.ArrayList();
    }

    public int MessageCount
    {
        get
        {
            return messageCount;
        }
    }

    /// <summary>
    /// Swaps in new empty lists and resets the count, so the next StoreMessage returns 1 again and
    /// positions restart at 0.
    /// </summary>
    public void ClearMessageCache()
    {
        messageCount = 0;
        messageId = new System.Collections.ArrayList();
        messageReturnAddress = new System.Collections.ArrayList();
        messageAuthor = new System.Collections.ArrayList();
        messageSubject = new System.Collections.ArrayList();
        messageBody = new System.Collections.ArrayList();
    }

    /// <summary>
    /// Appends to all five lists together, which keeps them the same length and aligned by
    /// position.
    /// </summary>
    public int StoreMessage(string messageReturnAddress, string messageAuthor, string messageSubject, string messageBody)
    {
        // increment message count
        messageCount++;

        this.messageId.Add(messageCount);
        this.messageReturnAddress.Add(messageReturnAddress);
        this.messageAuthor.Add(messageAuthor);
        this.messageSubject.Add(messageSubject);
        this.messageBody.Add(messageBody);
        
        return messageCount;
    }

    /// <summary>
    /// An index outside 0 to MessageCount - 1 makes the ArrayList indexer throw
    /// ArgumentOutOfRangeException; the other Retrive methods behave the same.
    /// </summary>
    public string RetriveMessageReturnAddress(int messageId)
    {
        return this.messageReturnAddress[messageId].ToString();
    }

    public string RetriveMessageAuthor(int messageId)
    {
        return this.messageAuthor[messageId].ToString();
    }

    public string RetriveMessageSubject(int messageId)
    {
        return this.messageSubject[messageId].ToString();
    }

    public string RetriveMessageBody(int messageId)
    {
        return this.messageBody[messageId].ToString();
    }
}
}

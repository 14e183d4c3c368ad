/*
 * Runs a WPF window that connects to a Calisto monitor, pulls the stored gas samples for a chosen
 * date range, and shows them in a sample list, a diagnostics table and a line chart, with CSV and
 * PNG export. A BackgroundWorker runs FetchData on a pool thread. FetchData calls Connect and then
 * walks back through samples from the end date toward the start date. Every UI change from that
 * thread is posted through the Dispatcher to AddItem or ShowMessageNotification. WorkCompleted
 * runs on the UI thread after each fetch, or is called directly by Disconnect and Apply. It reads
 * the flags disconnected, cancelByApply and failedConn to decide whether to clear the data, reopen
 * the connection inputs or start a new fetch. UI text comes from a language XML file loaded into
 * the resources dictionary and read through GetString, which takes an inline fallback.
 */
using AdonisUI;
using AdonisUI.Controls;
using GalneRo;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Threading;
using System.Xml;
using Color = System.Drawing.Color;
using Colors = System.Windows.Media.Colors;
using MessageBox = AdonisUI.Controls.MessageBox;
using MessageBoxImage = AdonisUI.Controls.MessageBoxImage;

namespace CalistoView
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    /// 
    public partial class MainWindow : AdonisUI.Controls.AdonisWindow
    {
        /// <summary>
        /// File version of the entry assembly, read once in the constructor and shown in the
        /// version label and the about box.
        /// </summary>
        string _fileVersion;
        /// <summary>
        /// Monitor connection built by Connect. OnConnect and WorkCompleted disconnect it and set
        /// it back to null. SetResources checks it for null to decide whether the monitor labels
        /// show N/A.
        /// </summary>
        Monitors.IMultigasMonitor calisto = null;
        /// <summary>
        /// Set by OnConnect and cleared by WorkCompleted. OnStop, OnDisconnect and OnApply cancel
        /// it when it is set; OnDisconnect and OnApply call WorkCompleted directly when it is null.
        /// </summary>
        BackgroundWorker worker = null;
        // Main view model.
        public PlotModel CalistoDataModel { get; set; }
        // The memory list.
        public Collection<DateValue> H2 { get; set; }
        /// <summary>
        /// Each collection is created in CreateModel, registered in seriesColl and given to one
        /// chart series as its Points. Values added here by AddDataToSeries are what InvalidatePlot
        /// later draws.
        /// </summary>
        public Collection<DateValue> CH4 { get; set; }
        public Collection<DateValue> C2H2 { get; set; }
        public Collection<DateValue> C2H4 { get; set; }
        public Collection<DateValue> C2H6 { get; set; }
        public Collection<DateValue> O2 { get; set; }
        public Collection<DateValue> N2 { get; set; }
        public Collection<DateValue> CO { get; set; }
        public Collection<DateValue> CO2 { get; set; }
        public Collection<DateValue> Water { get; set; }
        public Collection<DateValue> SF6 { get; set; }
        public Collection<DateValue> TDG { get; set; }
        public Collection<DateValue> TDCG { get; set; }
        public Collection<DateValue> THCG { get; set; }
        public Collection<DateValue> Load { get; set; }
        /// <summary>
        /// Filled from sample.RelativeSaturation in AddSampleToChart.
        /// </summary>
        public Collection<DateValue> RS { get; set; }
        /// <summary>
        /// Filled from sample.TopOilTemperature in AddSampleToChart.
        /// </summary>
        public Collection<DateValue> OilTemp { get; set; }

        /// <summary>
        /// Names of the resource files, without ".xml", whose embedded hash matched. The saved
        /// language is used only if it is in this list.
        /// </summary>
        List<string> languages = new List<string>();
        /// <summary>
        /// Maps a translation id to its text for the current language. LoadResources clears and
        /// refills it. If the file can't be read it stays empty, and every GetString call then
        /// returns its fallback.
        /// </summary>
        Dictionary<string, string> resources = new Dictionary<string, string>();
        private string resourceDir;
        /// <summary>
        /// Dotted text built in OnConnect from the four boxes. It is used in messages, the chart
        /// title and default export file names. WorkCompleted sets it to null after a disconnect or
        /// apply.
        /// </summary>
        private string ip;
        string calistoUsername;
        string calistoPassword;
        /// <summary>
        /// For a legacy monitor it is parsed from the port box. For CR9, Connect sets it to 443.
        /// WorkCompleted resets it to -1 until the next OnConnect.
        /// </summary>
        private int port;
        /// <summary>
        /// Selected index of the connection type list, passed as-is to the legacy monitor
        /// constructor.
        /// </summary>
        private int connType;
        /// <summary>
        /// Set by OnApply so WorkCompleted clears the data and, if a connection had been made,
        /// starts a new fetch. WorkCompleted resets it.
        /// </summary>
        private bool cancelByApply = false;
        /// <summary>
        /// Set by OnDisconnect so WorkCompleted clears the data, reopens the connection inputs and
        /// releases the monitor. WorkCompleted resets it.
        /// </summary>
        private bool disconnected = false;
        /// <summary>
        /// Holds every chart collection, so WorkCompleted can empty them all in one loop.
        /// </summary>
        List<Collection<DateValue>> seriesColl = new List<Collection<DateValue>>();
        /// <summary>
        /// Fetched samples, added only on the UI thread. This list is the source for the CSV export
        /// and for re-translating fault texts in SetResources.
        /// </summary>
        ObservableCollection<Sample> samples = new ObservableCollection<Sample>();
        Diagnostic diagnosticTool = new Diagnostic();

        /// <summary>
        /// Chosen through cbCalistoType. It selects the monitor class in Connect and the fields
        /// OnConnect requires. It also controls whether FetchData stops at the first failed read
        /// that returns no sample.
        /// </summary>
        private bool isLegacyCalisto = true;
        /// <summary>
        /// True while the constructor sets up controls, so OnNewLanguage and OnGasChecked ignore
        /// the events those changes raise.
        /// </summary>
        bool disableEvents = false;
        /// <summary>
        /// Set at the start of Connect and cleared on success. FetchData sets it again after any
        /// exception while fetching. While it is true and neither disconnect nor apply caused the
        /// stop, WorkCompleted leaves the notification on screen.
        /// </summary>
        bool failedConn = false;

        /// <summary>
        /// [0-9] matches only ASCII digits. An empty string contains no match, so IsValidNumber
        /// accepts it.
        /// </summary>
        private static readonly Regex _regex = new Regex("[^0-9]+"); //regex that matches disallowed text
        /// <summary>
        /// Result of GetMonitorInfo after a successful connect. It is read on the UI thread by
        /// SetMonitorInfo and cleared after a refused connection or a disconnect.
        /// </summary>
        private MonitorInfo monitorInfo;

        public MainWindow()
        {
            InitializeComponent();
            // Reads AssemblyFileVersionAttribute from the entry assembly, so the shown version is
            // the file version rather than the assembly version.
            _fileVersion = Assembly.GetEntryAssembly().GetCustomAttribute<AssemblyFileVersionAttribute>().Version;
            lblVersion.Content = _fileVersion;
            // Makes WPF bindings and formatting use the current culture instead of the en-US
            // default of FrameworkElement. WPF allows OverrideMetadata for this property on a type
            // only once per process.
            FrameworkElement.LanguageProperty.OverrideMetadata(typeof(FrameworkElement), new FrameworkPropertyMetadata(XmlLanguage.GetLanguage(CultureInfo.CurrentCulture.IetfLanguageTag)));

            // Setting langType.SelectedItem below raises OnNewLanguage. Without this flag that
            // handler would call SetResources, which reaches CalistoDataModel.Series while the
            // model is still null.
            disableEvents = true;
            // Language files are looked up in a Resources folder next to the executable.
            resourceDir = Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), "Resources");
            var lastLang = Properties.Settings.Default.Language;

            // Only files whose embedded hash matches are offered. A missing folder leaves the list
            // empty, and English is then chosen.
            if (Directory.Exists(resourceDir))
            {
                string[] files = Directory.GetFiles(resourceDir, "*.xml");
                foreach (var file in files)
                {
                    // hash comes from a "hash" processing instruction; hashcalc is computed from
                    // the Root element.
                    string hash = null;
                    string hashcalc = null;
                    // Verify if file is locked
                    using (var reader = XmlReader.Create(file))
                    {
                        // The loop stops once Root has been hashed. A hash instruction placed
                        // after Root is never read, so that file is not listed.
                        while (reader.Read() && hashcalc == null)
                        {
                            if (reader.NodeType == XmlNodeType.ProcessingInstruction && reader.Name == "hash")
                            {
                                hash = reader.Value.Trim();
                            }
                            else if (reader.NodeType == XmlNodeType.Element && reader.Name == "Root")
                            {
                                // Hashes the UTF-8 bytes of Root's outer markup with SHA-1.
                                // BitConverter gives pairs such as "0A-FF", and removing the
                                // dashes leaves "0AFF".
                                using (SHA1 sha1Hash = SHA1.Create())
                                {
                                    // ReadOuterXml returns Root with all its content and moves the
                                    // reader past the element.
                                    string inner = reader.ReadOuterXml();
                                    byte[] data = sha1Hash.ComputeHash(Encoding.UTF8.GetBytes(inner));
                                    hashcalc = BitConverter.ToString(data).Replace("-", "");
                                }
                            }
                        }
                        reader.Close();
                    }

                    // Both sides are upper-cased, so the stored hash may use either letter case.
                    if (hash != null && hash.ToUpper() == hashcalc.ToUpper())
                    {
                        // The language name is the file name without its extension, for example
                        // English.xml gives English. LoadResources appends ".xml" again.
                        var lang = Path.GetFileNameWithoutExtension(file);
                        languages.Add(lang);
                        langType.Items.Add(lang);
                    }
                }
            }
            // A saved language whose file is absent or failed the hash check also falls back to
            // English.
            if (string.IsNullOrEmpty(lastLang) || !languages.Contains(lastLang))
            {
                // default language
                lastLang = "English";
            }

            // OnNewLanguage ignores this change because disableEvents is set, so the resources are
            // loaded explicitly on the next line.
            langType.SelectedItem = lastLang;
            LoadResources(lastLang);

            // The notification row stays collapsed until ShowMessageNotification opens it.
            notifRow.Height = new GridLength(0);
            // If today is day D, the start is 23:59:59 on D−8 and the end is 23:59:59 on D. Only
            // samples strictly after the start are kept, so the range covers D−7 through D.
            dtpStart.SelectedDate = DateTime.Today.AddDays(-7).AddSeconds(-1);
            dtpEnd.SelectedDate = DateTime.Today.AddDays(1).AddSeconds(-1);

            // Lets XAML bindings reach this window's properties, such as CalistoDataModel.
            this.DataContext = this;
            // Must run after LoadResources, because CreateSeries translates series titles when it
            // creates them. Must run before SetResources, which loops over
            // CalistoDataModel.Series.
            CalistoDataModel = CreateModel();
            this.WindowState = WindowState.Maximized;
            disableEvents = false;

            // The chart legend is placed at the right edge.
            chart.Plot.ShowLegend(ScottPlot.Edge.Right);

            // Applies the loaded language to every label, list item, column header and series
            // title.
            SetResources();
        }
        bool _isDark = true;
        /// <summary>
        /// _isDark names the scheme now applied. When it is true the light scheme is set and the
        /// flag flips, so each call alternates. The label then names the scheme in use.
        /// </summary>
        private void ChangeTheme(object sender, RoutedEventArgs e)
        {
            ResourceLocator.SetColorScheme(Application.Current.Resources,
                               _isDark ? ResourceLocator.LightColorScheme : ResourceLocator.DarkColorScheme);


            _isDark = !_isDark;
            lblTheme.Content = _isDark ? GetString("Dark", "Dark") : GetString("Light", "Light");
        }


        private void Button_Click(object sender, RoutedEventArgs e)
        {
            var txt = new MessageBoxModel()
            {
                Text = "Calisto View" + Environment.NewLine + "A free simple diagnostic tool for DGA" + Environment.NewLine + Environment.NewLine + "Version: " + _fileVersion + Environment.NewLine + "Copyright (C) 2020-" + DateTime.Now.Year + " by Example Instruments. All rights reserved.",
                Caption = "Information",
                Icon = MessageBoxImage.Information,
                Buttons = new List<IMessageBoxButtonModel>()
                {
                    MessageBoxButtons.Ok()
                }
            };
            MessageBox.Show(txt);
        }

        /// <summary>
        /// Cancels a paste that isn't plain text or contains a non-digit. For example, "80a" and
        /// "-1" are refused and "8080" passes. An empty string passes because IsValidNumber finds
        /// no disallowed character.
        /// </summary>
        private void PortTextBoxPasting(object sender, DataObjectPastingEventArgs e)
        {
            if (e.DataObject.GetDataPresent(typeof(string)))
            {
                string text = (string)e.DataObject.GetData(typeof(string));
                if (!IsValidNumber(text))
                {
                    e.CancelCommand();
                }
            }
            else
            {
                e.CancelCommand();
            }
        }

        private void PortTextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Setting Handled keeps the typed text out of the box, so only digits get in.
            e.Handled = !(IsValidNumber(e.Text));
        }

        /// <summary>
        /// Accepts pasted text only if it is all digits and parses to a value of 255 or less. Only
        /// the pasted text is checked. For example, "300" is refused and "42" passes. "" fails
        /// int.TryParse and is refused, and "99999999999" overflows int, fails to parse and is
        /// refused.
        /// </summary>
        private void IPTextBoxPasting(object sender, DataObjectPastingEventArgs e)
        {
            if (e.DataObject.GetDataPresent(typeof(string)))
            {
                string text = (string)e.DataObject.GetData(typeof(string));
                if (!IsValidNumber(text))
                {
                    e.CancelCommand();
                }
                else
                {
                    if (int.TryParse(text, out int p))
                    {
                        if (p > 255)
                        {
                            e.CancelCommand();
                            return;
                        }
                    }
                    else
                    {
                        e.CancelCommand();
                        return;
                    }
                }
            }
            else
            {
                e.CancelCommand();
            }
        }

        /// <summary>
        /// Builds the text the box would hold by inserting the typed characters at the caret. If
        /// that value is over 255, the whole box is set to "255" and the input is swallowed. For
        /// example, "25" with the caret at the end plus "6" gives 256, and the box becomes "255".
        /// With the caret at the start, "625" is clamped the same way. Text that overflows int
        /// fails to parse and is dropped.
        /// </summary>
        private void IPTextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            if (IsValidNumber(e.Text))
            {
                TextBox ref_text_box = (TextBox)sender;
                //our default type is int     
                if (int.TryParse(ref_text_box.Text.Insert(ref_text_box.CaretIndex, e.Text), out int p))
                {
                    //based on our given conditions,reset to value to 255.
                    if (p > 255)
                    {
                        //Needed to remove event listener to avoid loop call
                        ref_text_box.PreviewTextInput -= IPTextBox_PreviewTextInput;
                        ref_text_box.Text = 255.ToString();
                        ref_text_box.PreviewTextInput += IPTextBox_PreviewTextInput;

                        e.Handled = true;
                    }
                    else
                    {
                        e.Handled = false;
                    }
                }
                else
                {
                    e.Handled = true;
                }
            }
            else
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// True when the text has no character outside 0-9, including the empty string. Signs,
        /// spaces, dots and non-ASCII digits make it false.
        /// </summary>
        private static bool IsValidNumber(string text)
        {
            return !_regex.IsMatch(text);
        }
        private void OnNewLanguage(object sender, SelectionChangedEventArgs e)
        {
            // Acts only after setup and only when exactly one item was added. It then reloads the
            // dictionary and reapplies every text, including fault texts already shown.
            if (!disableEvents && e.AddedItems.Count == 1)
            {
                LoadResources(e.AddedItems[0] as string);
                SetResources();
            }
        }
        /// <summary>
        /// Blocks typed text that int.TryParse rejects. For example, "7" passes, while "a", "." or
        /// a lone "-" is blocked.
        /// </summary>
        private void OnPortPreview(object sender, TextCompositionEventArgs e)
        {
            if (!int.TryParse(e.Text, out _))
            {
                e.Handled = true;
            }
        }
        /// <summary>
        /// Same test as OnPortPreview. Unlike IPTextBox_PreviewTextInput, it doesn't check the 255
        /// limit.
        /// </summary>
        private void OnIPPreview(object sender, TextCompositionEventArgs e)
        {
            if (!int.TryParse(e.Text, out _))
            {
                e.Handled = true;
            }
        }
        /// <summary>
        /// Runs on the worker thread inside FetchData, so every UI change is posted with
        /// Dispatcher.BeginInvoke. It builds a legacy or CR9 monitor and calls Connect on it. On
        /// success it stores GetMonitorInfo for SetMonitorInfo. It returns false after a refused
        /// connection or any exception.
        /// </summary>
        private bool Connect()
        {
            bool ok = true;
            // Set before the attempt so that, if the attempt fails, WorkCompleted leaves the red
            // message visible instead of hiding it.
            failedConn = true;
            // hideWait is false here, so the loading indicator shows while the attempt runs.
            this.Dispatcher.BeginInvoke(new Action(() => ShowMessageNotification(string.Format(GetString("MonitorConn", "Connection attempt to monitor IP address {0}..."), ip), true, null, false)));
            try
            {
                // Connection to Calisto
                if (isLegacyCalisto)
                {
                    calisto = new Monitors.CalistoLegacyMonitor(ip, port, connType, true);
                }
                else
                {
                    calisto = new Monitors.CalistoR9Monitor(ip, calistoUsername, calistoPassword);
                    // A CR9 monitor is reached with a username and password. Port is set to 443 so
                    // the messages here and in FetchData show a port.
                    port = 443;
                }


                // A Connect call that returns false is handled like an exception: an error box
                // plus a red notification, with the loading indicator hidden because hideWait is
                // true.
                if (!calisto.Connect())
                {
                    var msg = string.Format(GetString("UnableConnectCalisto", "Unable to connect to Calisto with IP {0} and port {1}."), ip, port);

                    this.Dispatcher.BeginInvoke(new Action(() => ShowError(msg, GetString("Error", "Error"))));
                    this.Dispatcher.BeginInvoke(new Action(() => ShowMessageNotification(msg, true, Colors.Red, true)));

                    ok = false;
                    // Cleared so that information from an earlier monitor doesn't remain.
                    monitorInfo = null;
                }
                else
                {
                    // Read on this worker thread and shown later on the UI thread through
                    // SetMonitorInfo.
                    monitorInfo = calisto.GetMonitorInfo();
                    this.Dispatcher.BeginInvoke(new Action(() => SetMonitorInfo()));
                }
            }
            catch (IOException)
            {
                var msg = string.Format(GetString("UnableConnectCalisto", "Unable to connect to Calisto with IP {0} and port {1}."), ip, port);
                this.Dispatcher.BeginInvoke(new Action(() => ShowMessageNotification(msg, true, Colors.Red, true)));
                this.Dispatcher.BeginInvoke(new Action(() => ShowError(msg, GetString("Error", "Error"))));
                ok = false;
            }
            catch (Exception ex)
            {
                // Any other exception gives the same notification, but the error box shows the
                // exception's own message under the Unknown Error caption.
                var msg = string.Format(GetString("UnableConnectCalisto", "Unable to connect to Calisto with IP {0} and port {1}."), ip, port);
                this.Dispatcher.BeginInvoke(new Action(() => ShowMessageNotification(msg, true, Colors.Red, true)));
                this.Dispatcher.BeginInvoke(new Action(() => ShowError(ex.Message, GetString("UnkErr", "Unknown Error"))));
                ok = false;
            }

            // On success the flag is cleared, the notification is hidden and the controls switch
            // to the connected state. The posts run in order, so FetchData's fetching message,
            // posted next, appears after the hide.
            if (ok)
            {
                failedConn = false;
                this.Dispatcher.BeginInvoke(new Action(() => ShowMessageNotification("", false, null, false)));
                this.Dispatcher.BeginInvoke(new Action(() => SetConnectionControls()));
            }

            return ok;
        }

        private void ShowError(string msg, string caption)
        {
            // Modal message box with a single OK button; the call returns when the user closes it.
            var txt = new MessageBoxModel()
            {
                Text = msg,
                Caption = caption,
                Icon = MessageBoxImage.Error,
                Buttons = new List<IMessageBoxButtonModel>()
                {
                    MessageBoxButtons.Ok()
                }
            };
            MessageBox.Show(txt);

        }

        /// <summary>
        /// Does nothing when monitorInfo is null. The title set here reaches the chart the next
        /// time InvalidatePlot copies CalistoDataModel.Title onto the plot.
        /// </summary>
        private void SetMonitorInfo()
        {
            if (monitorInfo != null)
            {
                lbSerNb2.Content = monitorInfo.SerialNumber;
                lbModel2.Content = monitorInfo.Model;
                lbMonTime2.Content = monitorInfo.InstrumentTime;
                CalistoDataModel.Title = $"Calisto: {monitorInfo.SerialNumber} (IP: {ip})";
            }

        }


        /// <summary>
        /// Puts the window in the connected state: connection inputs are locked and Connect is
        /// disabled. WorkCompleted reads a disabled Connect button as the sign that a connection
        /// was made.
        /// </summary>
        private void SetConnectionControls()
        {
            this.btStop.IsEnabled = true;
            this.gvIP.IsEnabled = false;
            this.calistoPort.IsEnabled = false;
            connectionType.IsEnabled = false;
            tbUserName.IsEnabled = false;
            tbPassword.IsEnabled = false;
            tabControl1.IsEnabled = true;
            btConnect.IsEnabled = false;
            btDisconnect.IsEnabled = true;
            btExportChart.IsEnabled = true;
            btExport.IsEnabled = true;
        }

        /// <summary>
        /// FetchData checks CancellationPending only once per loop pass, so a pass already running
        /// finishes first, including its one-second wait. Neither disconnected nor cancelByApply is
        /// set, so WorkCompleted keeps the fetched data.
        /// </summary>
        private void OnStop(object sender, RoutedEventArgs e)
        {
            if (worker != null)
            {
                btStop.IsEnabled = false;
                worker.CancelAsync();
            }
        }

        private void OnConnect(object sender, RoutedEventArgs e)
        {
            // A connection attempt still running keeps its worker; a second click is ignored.
            if (worker != null)
            {
                return;
            }

            // Releasing the previous monitor here is what gives the restart from WorkCompleted
            // after Apply a fresh connection.
            if (calisto != null)
            {
                calisto.Disconnect();
                calisto = null;
            }

            if (!string.IsNullOrWhiteSpace(ip1.Text) && !string.IsNullOrWhiteSpace(ip2.Text) && !string.IsNullOrWhiteSpace(ip3.Text) && !string.IsNullOrWhiteSpace(ip4.Text))
            {
                // A legacy monitor needs a port. A CR9 monitor needs a username and a password. If
                // either requirement fails, control falls through to the error box below.
                if ((isLegacyCalisto && !string.IsNullOrWhiteSpace(calistoPort.Text)) || (!isLegacyCalisto && !string.IsNullOrWhiteSpace(tbUserName.Text) && !string.IsNullOrWhiteSpace(tbPassword.Password)))
                {
                    if (isLegacyCalisto)
                    {
                        connType = connectionType.SelectedIndex;

                        // A port that fails to parse leaves the earlier value in place.
                        if (int.TryParse(calistoPort.Text, out int port2))
                        {
                            port = port2;
                        }
                    }
                    else
                    {
                        calistoUsername = tbUserName.Text;
                        calistoPassword = tbPassword.Password;
                    }

                    // Each part is re-formatted from its parsed int, so leading zeros drop: a box
                    // holding "010" becomes "10". If any box fails to parse, ip keeps its earlier
                    // value.
                    if (int.TryParse(ip1.Text, out int p1) &&
                        int.TryParse(ip2.Text, out int p2) &&
                        int.TryParse(ip3.Text, out int p3) &&
                        int.TryParse(ip4.Text, out int p4))
                    {
                        ip = $"{p1}.{p2}.{p3}.{p4}";
                    }
                    // current starts at the end date and walks backward in FetchData. endTime
                    // keeps the end date fixed for GetSampleBefore. An empty picker falls back to
                    // now, or to now minus seven days for the start.
                    current = CreateDateTime(dtpEnd, DateTime.Now);
                    endTime = current;
                    start = CreateDateTime(dtpStart, DateTime.Now.AddDays(-7));

                    // A BackgroundWorker created on the UI thread raises RunWorkerCompleted there,
                    // so WorkCompleted can touch controls. CancelAsync throws unless
                    // WorkerSupportsCancellation is true.
                    worker = new BackgroundWorker();
                    worker.DoWork += FetchData;
                    worker.RunWorkerCompleted += WorkCompleted;
                    worker.WorkerSupportsCancellation = true;
                    worker.RunWorkerAsync();
                    return;
                }
            }

            var txt = new MessageBoxModel()
            {
                Text = GetString("UnspecifiedCalisto", "The Calisto IP and port must be specified."),
                Caption = GetString("Error", "Error"),
                Icon = MessageBoxImage.Error,
                Buttons = new List<IMessageBoxButtonModel>()
            {
                MessageBoxButtons.Ok()
            }
            };
            MessageBox.Show(txt);
        }
        /// <summary>
        /// Disables the data buttons, marks the window disconnected and clears the monitor info.
        /// With a fetch running, it cancels and WorkCompleted finishes the teardown when the worker
        /// ends. With none running, it calls WorkCompleted at once.
        /// </summary>
        private void OnDisconnect(object sender, RoutedEventArgs e)
        {
            btDisconnect.IsEnabled = false;
            btExportChart.IsEnabled = false;
            btExport.IsEnabled = false;
            btApply.IsEnabled = false;
            this.btReset.IsEnabled = false;
            disconnected = true;
            monitorInfo = null;
            CalistoDataModel.Title = "";

            if (worker != null)
            {
                worker.CancelAsync();
            }
            else
            {
                WorkCompleted(null, null);
            }
        }
        /// <summary>
        /// Sets the range to midnight seven days ago through now. This differs from the
        /// constructor's 23:59:59 bounds. It also selects index 1 in both type lists and then runs
        /// the Apply path.
        /// </summary>
        private void OnReset(object sender, RoutedEventArgs e)
        {
            dtpStart.SelectedDate = DateTime.Today.AddDays(-7);
            dtpEnd.SelectedDate = DateTime.Now;
            cbTransformerType.SelectedIndex = 1;
            cbOilType.SelectedIndex = 1;
            this.OnApply(null, null);
        }
        /// <summary>
        /// cancelByApply makes WorkCompleted clear the data and, if a connection was made, start a
        /// new fetch with the current pickers and type selections. The buttons disabled here stay
        /// off until WorkCompleted enables them again.
        /// </summary>
        private void OnApply(object sender, RoutedEventArgs e)
        {
            cancelByApply = true;
            if (worker != null)
            {
                btApply.IsEnabled = false;
                btDisconnect.IsEnabled = false;
                this.btReset.IsEnabled = false;
                worker.CancelAsync();
            }
            else
            {
                WorkCompleted(null, null);
            }
        }
        /// <summary>
        /// Writes the samples as text delimited by the culture's list separator, encoded as UTF-8.
        /// A culture whose separator is ";" produces semicolon-delimited files, so decimal commas
        /// in values don't split cells. With no samples, a No Data box is shown instead.
        /// </summary>
        private void OnExportSamples(object sender, RoutedEventArgs e)
        {
            var listSeparator = Thread.CurrentThread.CurrentCulture.TextInfo.ListSeparator;
            try
            {
                if (samples.Count > 0)
                {
                    var sfd = new SaveFileDialog();
                    sfd.Filter = GetString("CSV", "Comma Separated Values|*.csv");
                    sfd.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
                    // The default file name is the IP with dots turned into hyphens, so a.b.c.d
                    // becomes a-b-c-d.
                    sfd.FileName = ip.Replace(".", "-");
                    // ShowDialog returns false when the user cancels, and then nothing is written.
                    if (sfd.ShowDialog().Value)
                    {
                        var sb = new StringBuilder();

                        // Header
                        AppendHeader(sb, "Date", listSeparator);
                        AppendHeader(sb, "H2", listSeparator);
                        AppendHeader(sb, "CH4", listSeparator);
                        AppendHeader(sb, "C2H2", listSeparator);
                        AppendHeader(sb, "C2H4", listSeparator);
                        AppendHeader(sb, "C2H6", listSeparator);
                        AppendHeader(sb, "O2", listSeparator);
                        AppendHeader(sb, "N2", listSeparator);
                        AppendHeader(sb, "CO", listSeparator);
                        AppendHeader(sb, "CO2", listSeparator);
                        AppendHeader(sb, "Water", listSeparator);
                        AppendHeader(sb, "SF6", listSeparator);
                        AppendHeader(sb, "TDG", listSeparator);
                        AppendHeader(sb, "TDCG", listSeparator);
                        AppendHeader(sb, "THCG", listSeparator);
                        AppendHeader(sb, "Load", listSeparator);
                        AppendHeader(sb, "RS", listSeparator);
                        AppendHeader(sb, "OilTemp", listSeparator);
                        AppendHeader(sb, "DuvalTriangle", listSeparator);
                        AppendHeader(sb, "Rogers", listSeparator);
                        AppendHeader(sb, "IEC60599", listSeparator);
                        AppendHeader(sb, "Doernenburg", listSeparator);
                        AppendHeader(sb, "Keygas", listSeparator);
                        // The last header gets no separator. There are 24 names: the date, 17
                        // measured values and 6 diagnosis texts, in the same order as the row
                        // values below.
                        AppendHeader(sb, "IEEECond", null);
                        sb.AppendLine();

                        foreach (var sample in samples)
                        {
                            // The date uses the current culture's default format.
                            sb.Append(sample.SampledDate.ToString());
                            sb.Append(listSeparator);
                            // Numbers use current-culture formatting. A null value leaves an empty
                            // cell, and every value, the last included, is followed by the
                            // separator.
                            AppendValue(sb, sample.H2);
                            AppendValue(sb, sample.CH4);
                            AppendValue(sb, sample.C2H2);
                            AppendValue(sb, sample.C2H4);
                            AppendValue(sb, sample.C2H6);
                            AppendValue(sb, sample.O2);
                            AppendValue(sb, sample.N2);
                            AppendValue(sb, sample.CO);
                            AppendValue(sb, sample.CO2);
                            AppendValue(sb, sample.Water);
                            AppendValue(sb, sample.SF6);
                            AppendValue(sb, sample.TDG);
                            AppendValue(sb, sample.TDCG);
                            AppendValue(sb, sample.THCG);
                            AppendValue(sb, sample.Load);
                            AppendValue(sb, sample.RelativeSaturation);
                            AppendValue(sb, sample.TopOilTemperature);
                            // The diagnosis texts are written in the current UI language, because
                            // SetResources re-translates them whenever the language changes.
                            AppendValue(sb, sample.DuvalTriangleFault);
                            AppendValue(sb, sample.RogersGasRatiosFault);
                            AppendValue(sb, sample.IEC60599GasRatiosFault);
                            AppendValue(sb, sample.DoernenburgFault);
                            AppendValue(sb, sample.KeyGasFault);
                            AppendValue(sb, sample.IEEEConditionFault);
                            sb.AppendLine();
                        }

                        // WriteAllText replaces any existing file at that path.
                        File.WriteAllText(sfd.FileName, sb.ToString(), Encoding.UTF8);
                    }
                }
                else
                {
                    ShowError(GetString("NoSample", "There is no available sample from a Calisto."), GetString("NoData", "No Data"));
                }
            }
            catch (UnauthorizedAccessException)
            {
                ShowError(GetString("AccessDenied", "Verify that you have access to write a file to the specified directory."), GetString("Error", "Error"));
            }
            catch (PathTooLongException)
            {
                ShowError(GetString("PathTooLong", "The full path is too long. Try to change the location of the file."), GetString("Error", "Error"));
            }
            catch (DirectoryNotFoundException)
            {
                ShowError(GetString("MissingDir", "The directory does not exist."), GetString("Error", "Error"));
            }
            catch
            {
                ShowError(GetString("UnkErrOcc", "An unknown error ocurred. Try again."), GetString("Error", "Error"));
            }
        }

        private void OnClosing(object sender, CancelEventArgs e)
        {
            // Closing runs the disconnect path. With no fetch running, WorkCompleted releases the
            // monitor at once. With a fetch running, only cancellation is requested.
            OnDisconnect(null, null);
        }

        /// <summary>
        /// Called when the worker ends, or directly with null arguments by OnDisconnect and
        /// OnApply; it runs on the UI thread in both cases. It decides between three outcomes: keep
        /// the data after Stop or a natural end, clear everything and reopen the inputs after a
        /// disconnect, or clear the data and refetch after Apply.
        /// </summary>
        private void WorkCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Determine if it was a connect or a create before work was completed
            // Stop is cancel to Connect
            bool wasConnectBeforeComplete = !btConnect.IsEnabled;

            // Cleared before OnConnect may be called below for Apply. Otherwise OnConnect would
            // see a worker and return without starting one.
            worker = null;
            // The notification is hidden unless the connection failed and the user didn't
            // disconnect or apply. For example, after the retry limit is reached, the red "unable
            // to connect" message stays.
            if (!failedConn || disconnected || cancelByApply)
            {
                notifRow.Dispatcher.BeginInvoke(new Action(() => ShowMessageNotification(null, false, null, false)));
            }

            if (disconnected || cancelByApply)
            {
                samples.Clear();
                sampleView.Items.Clear();
                diagView.Items.Clear();

                foreach (var series in seriesColl)
                    series.Clear();

                // Redraws the chart from the now-empty collections.
                InvalidatePlot();

                // OnConnect sets both again before the next fetch.
                port = -1;
                ip = null;

                tabControl1.IsEnabled = false;

                if (disconnected)
                {
                    lbSampleCount.Text = "0";
                    gvIP.IsEnabled = true;
                    calistoPort.IsEnabled = true;
                    connectionType.IsEnabled = true;
                    tbUserName.IsEnabled = true;
                    tbPassword.IsEnabled = true;
                    disconnected = false;
                    btConnect.IsEnabled = true;
                    lbModel2.Content = GetString("NotApplicable", "N/A");
                    lbSerNb2.Content = GetString("NotApplicable", "N/A");
                    lbMonTime2.Content = GetString("NotApplicable", "N/A");
                    // The monitor is released here rather than in OnDisconnect, so a fetch still
                    // running can finish first.
                    if (calisto != null)
                    {
                        calisto.Disconnect();
                        calisto = null;
                    }
                }
                else if (cancelByApply)
                {
                    btDisconnect.IsEnabled = true;
                    cancelByApply = false;

                    // A restart re-reads the pickers, type lists and connection fields in
                    // OnConnect, which also disconnects the old monitor.
                    if (wasConnectBeforeComplete)
                    {
                        this.OnConnect(btApply, null);
                    }
                }
                // Apply and Reset come back on after both the disconnect and the apply paths.
                btApply.IsEnabled = true;
                this.btReset.IsEnabled = true;
            }
            // Stop is switched off after every completion. Only SetConnectionControls switches it
            // on again.
            this.btStop.IsEnabled = false;
        }
        /// <summary>
        /// Runs on the worker thread. The first request asks for a sample between start and
        /// current. Later requests ask for the sample before the last index within start and
        /// endTime. Each sample's date becomes current, so the loop ends once current reaches start
        /// or earlier. It also ends on cancel, a null sample after a successful call, a CR9 failure
        /// with no sample, or 60 failed attempts.
        /// </summary>
        private void FetchData(object sender, DoWorkEventArgs e)
        {
            if (Connect())
            {
                // -1 means no sample has been read yet, which selects GetSampleAfter for the first
                // request.
                int id = -1;
                failedConn = false;
                // Counts failed reads and exceptions together. A success never resets it, so 60
                // failures spread across one fetch end it.
                int countNull = 0;
                bool exit = false;

                notifRow.Dispatcher.BeginInvoke(new Action(() => ShowMessageNotification(string.Format(GetString("FetchingSamples", "Fetching samples from Calisto {0}:{1}"), ip, port), true, null, false)));

                while (!worker.CancellationPending && current > start && countNull < 60 && !exit)
                {
                    try
                    {
                        MonitorSample res;
                        bool get = false;
                        if (id == -1)
                        {
                            get = calisto.GetSampleAfter(start, current, true, out res);
                        }
                        else
                        {
                            get = calisto.GetSampleBefore(start, endTime, id, out res);
                        }

                        if (get)
                        {
                            if (res != null)
                            {
                                id = res.Index;
                                var sample = new Sample(res);

                                // A sample dated at or before start isn't shown, but current still
                                // takes its date, which ends the loop.
                                if (sample.SampledDate > start)
                                {
                                    // The list is added to on the UI thread, which alone reads it.
                                    sampleView.Dispatcher.BeginInvoke(new Action(() => { this.samples.Add(sample); AddItem(sample); }));
                                }
                                current = sample.SampledDate;
                            }
                            else
                            {
                                // A successful call that returns no sample ends the fetch.
                                exit = true;
                            }

                            // After a recovered exception, the red retry message is replaced by
                            // the normal fetching message.
                            if (failedConn)
                            {
                                failedConn = false;
                                notifRow.Dispatcher.BeginInvoke(new Action(() => ShowMessageNotification(string.Format(GetString("FetchingSamples", "Fetching samples from Calisto {0}:{1}"), ip, port), true, null, false)));
                            }
                        }
                        else
                        {
                            // For CR9, a failed call with no sample ends the fetch quietly by
                            // hiding the notification.
                            if (res == null && !isLegacyCalisto)
                            {
                                notifRow.Dispatcher.BeginInvoke(new Action(() => ShowMessageNotification("", false, null, false)));
                                exit = true;
                            }
                            else if (countNull == 10)
                            {
                                notifRow.Dispatcher.BeginInvoke(new Action(() => ShowMessageNotification("", false, null, false)));
                            }

                            countNull++;
                            // Waits one second per failed read, so 60 failed reads take at least a
                            // minute.
                            Thread.Sleep(1000);
                        }
                    }
                    catch (Exception)
                    {
                        // Exceptions count toward the same limit but wait only half a second. The
                        // retry number shown is the count after the increment, so the first
                        // exception shows 1.
                        countNull++;
                        failedConn = true;
                        notifRow.Dispatcher.BeginInvoke(new Action(() => ShowMessageNotification(string.Format(GetString("UnableFetchingSamples", "Fetching samples from Calisto (Unable to connect to Calisto IP {0} - Port {1} [Retry: {2}])"), ip, port, countNull), true, Colors.Red, false)));
                        Thread.Sleep(500);
                    }
                }

                // Runs on every exit from the loop. The calisto field stays set, and WorkCompleted
                // or OnConnect disconnect it again later.
                calisto.Disconnect();
                // failedConn is true here only if the last attempt threw. The message uses
                // hideWait true, and WorkCompleted leaves it visible.
                if (failedConn)
                {
                    notifRow.Dispatcher.BeginInvoke(new Action(() => ShowMessageNotification(string.Format(GetString("UnableConnCalisto", "UNABLE TO CONNECT TO CALISTO IP {0} - PORT {1}"), ip, port), true, Colors.Red, true)));
                }
            }
        }
        /// <summary>
        /// Saves the current plot as a PNG of 1000 by 600 pixels. The default file name is built
        /// from ip the same way as for the CSV export.
        /// </summary>
        private void OnExportChartToPdf(object sender, RoutedEventArgs e)
        {
            try
            {
                var sfd = new SaveFileDialog();
                sfd.Filter = "PNG|*.png";
                sfd.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
                sfd.FileName = ip.Replace(".", "-");
                if (sfd.ShowDialog().Value)
                {
                    chart.Plot.SavePng(sfd.FileName, 1000, 600);
                }
            }
            catch (UnauthorizedAccessException)
            {
                ShowError(GetString("AccessDenied", "Verify that you have access to write a file to the specified directory."), GetString("Error", "Error"));
            }
            catch (PathTooLongException)
            {
                ShowError(GetString("PathTooLong", "The full path is too long. Try to change the location of the file."), GetString("Error", "Error"));
            }
            catch (DirectoryNotFoundException)
            {
                ShowError(GetString("MissingDir", "The directory does not exist."), GetString("Error", "Error"));
            }
            catch
            {
                ShowError(GetString("UnkErrOcc", "An unknown error ocurred. Try again."), GetString("Error", "Error"));
            }
        }
        /// <summary>
        /// Takes the checkbox name without its first two characters (for example cbH2 gives H2) as
        /// the series id, sets that series' visibility and redraws. It acts only while the tab at
        /// index 2 is selected. Any exception, such as no series with that id, is swallowed.
        /// </summary>
        private void OnGasChecked(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!disableEvents && tabControl1.SelectedIndex == 2)
                {
                    var cbname = (sender as CheckBox).Name.Remove(0, 2);

                    // update
                    var serie = CalistoDataModel.Series.First(x => x.SeriesId == cbname);
                    serie.IsVisible = (sender as CheckBox).IsChecked.Value;

                    InvalidatePlot();
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Reapplies every translated text. It is called from the constructor and after each
        /// language change.
        /// </summary>
        private void SetResources()
        {
            btReset.Content = GetString("Reset", "Reset");
            btApply.Content = GetString("Apply", "Apply");
            btConnect.Content = GetString("Connect", "Connect");
            btDisconnectText.Content = GetString("Disconnect", "Disconnect");
            btExportText.Content = GetString("ExportSamples", "Export Samples");
            btExportChartText.Content = GetString("ExportChart", "Export Chart to PDF");
            lbConnectionInfo.Header = GetString("CalistoConnInfo", "Calisto Connection Info");
            lbCalistoIp.Content = GetString("CalistoIP", "Calisto IP:");
            lbCalistoPort.Content = GetString("CalistoPort", "Calisto Port:");
            lbConnType.Content = GetString("ConnType", "Connection Type:");
            lbTransChars.Header = GetString("TransChar", "Transformer Characteristics");
            lbTransType.Content = GetString("TransType", "Transformer Type:");
            lbOilType.Content = GetString("OilType", "Oil Type:");
            lbDataRange.Content = GetString("DataRange", "Data Range:");
            lbTo.Content = GetString("To", "To:");
            tbTrends2.Content = GetString("Trends", "Trends");
            tbSamples2.Content = GetString("Samples", "Samples");
            tbDiag.Content = GetString("Diagnostics", "Diagnostics");
            gbGas.Header = GetString("DGAGases", "DGA Gases");
            lbLang.Content = GetString("Language", "Language:");
            lbAppSettings.Header = GetString("AppSettings", "Application Settings");
            lbMonInfo.Header = GetString("MonitorInfo", "Monitor Information");
            lbSerNb.Content = GetString("SerialNumber", "Serial Number");
            lbModel.Content = GetString("Model", "Model");
            lbMonTime.Content = GetString("MonTime", "Monitor Time");
            btStopText.Content = GetString("Stop", "Stop");
            lbSampleCountTxt.Text = GetString("TotalSpl", "Total number of samples:");
            lblTheme.Content = _isDark ? GetString("Dark", "Dark") : GetString("Light", "Light");
            // The selected index is saved and restored, because replacing a selected item in Items
            // can clear the selection.
            var index = cbOilType.SelectedIndex;
            cbOilType.Items[0] = GetString("Unknown", "Unknown");
            cbOilType.Items[1] = GetString("Mineral", "Mineral");
            cbOilType.SelectedIndex = index;
            index = cbTransformerType.SelectedIndex;
            // Only the first transformer type item is translated.
            cbTransformerType.Items[0] = GetString("Unknown", "Unknown");
            cbTransformerType.SelectedIndex = index;

            index = cbCalistoType.SelectedIndex;
            cbCalistoType.Items[0] = GetString("Legacy", "Legacy");
            cbCalistoType.Items[1] = GetString("CR9", "CR9");
            cbCalistoType.SelectedIndex = index;
            lbCalistoType.Content = GetString("CalistoType", "Calisto Type");
            lbUserName.Content = GetString("Username", "Username");
            lbPassword.Content = GetString("Password", "Password");


            // Each column header uses its HeaderStringFormat as both the resource id and the
            // fallback. The sample grid needs at least 18 columns and the diagnostics grid at
            // least 13.
            GridView gridView = (GridView)sampleView.View;
            gridView.Columns[0].Header = GetString(gridView.Columns[0].HeaderStringFormat, gridView.Columns[0].HeaderStringFormat);
            gridView.Columns[1].Header = GetString(gridView.Columns[1].HeaderStringFormat, gridView.Columns[1].HeaderStringFormat);
            gridView.Columns[2].Header = GetString(gridView.Columns[2].HeaderStringFormat, gridView.Columns[2].HeaderStringFormat);
            gridView.Columns[3].Header = GetString(gridView.Columns[3].HeaderStringFormat, gridView.Columns[3].HeaderStringFormat);
            gridView.Columns[4].Header = GetString(gridView.Columns[4].HeaderStringFormat, gridView.Columns[4].HeaderStringFormat);
            gridView.Columns[5].Header = GetString(gridView.Columns[5].HeaderStringFormat, gridView.Columns[5].HeaderStringFormat);
            gridView.Columns[6].Header = GetString(gridView.Columns[6].HeaderStringFormat, gridView.Columns[6].HeaderStringFormat);
            gridView.Columns[7].Header = GetString(gridView.Columns[7].HeaderStringFormat, gridView.Columns[7].HeaderStringFormat);
            gridView.Columns[8].Header = GetString(gridView.Columns[8].HeaderStringFormat, gridView.Columns[8].HeaderStringFormat);
            gridView.Columns[9].Header = GetString(gridView.Columns[9].HeaderStringFormat, gridView.Columns[9].HeaderStringFormat);
            gridView.Columns[10].Header = GetString(gridView.Columns[10].HeaderStringFormat, gridView.Columns[10].HeaderStringFormat);
            gridView.Columns[11].Header = GetString(gridView.Columns[11].HeaderStringFormat, gridView.Columns[11].HeaderStringFormat);
            gridView.Columns[12].Header = GetString(gridView.Columns[12].HeaderStringFormat, gridView.Columns[12].HeaderStringFormat);
            gridView.Columns[13].Header = GetString(gridView.Columns[13].HeaderStringFormat, gridView.Columns[13].HeaderStringFormat);
            gridView.Columns[14].Header = GetString(gridView.Columns[14].HeaderStringFormat, gridView.Columns[14].HeaderStringFormat);
            gridView.Columns[15].Header = GetString(gridView.Columns[15].HeaderStringFormat, gridView.Columns[15].HeaderStringFormat);
            gridView.Columns[16].Header = GetString(gridView.Columns[16].HeaderStringFormat, gridView.Columns[16].HeaderStringFormat);
            gridView.Columns[17].Header = GetString(gridView.Columns[17].HeaderStringFormat, gridView.Columns[17].HeaderStringFormat);

            GridView diagGridView = (GridView)diagView.View;
            diagGridView.Columns[0].Header = GetString(diagGridView.Columns[0].HeaderStringFormat, diagGridView.Columns[0].HeaderStringFormat);
            diagGridView.Columns[1].Header = GetString(diagGridView.Columns[1].HeaderStringFormat, diagGridView.Columns[1].HeaderStringFormat);
            diagGridView.Columns[2].Header = GetString(diagGridView.Columns[2].HeaderStringFormat, diagGridView.Columns[2].HeaderStringFormat);
            diagGridView.Columns[3].Header = GetString(diagGridView.Columns[3].HeaderStringFormat, diagGridView.Columns[3].HeaderStringFormat);
            diagGridView.Columns[4].Header = GetString(diagGridView.Columns[4].HeaderStringFormat, diagGridView.Columns[4].HeaderStringFormat);
            diagGridView.Columns[5].Header = GetString(diagGridView.Columns[5].HeaderStringFormat, diagGridView.Columns[5].HeaderStringFormat);
            diagGridView.Columns[6].Header = GetString(diagGridView.Columns[6].HeaderStringFormat, diagGridView.Columns[6].HeaderStringFormat);
            diagGridView.Columns[7].Header = GetString(diagGridView.Columns[7].HeaderStringFormat, diagGridView.Columns[7].HeaderStringFormat);
            diagGridView.Columns[8].Header = GetString(diagGridView.Columns[8].HeaderStringFormat, diagGridView.Columns[8].HeaderStringFormat);
            diagGridView.Columns[9].Header = GetString(diagGridView.Columns[9].HeaderStringFormat, diagGridView.Columns[9].HeaderStringFormat);
            diagGridView.Columns[10].Header = GetString(diagGridView.Columns[10].HeaderStringFormat, diagGridView.Columns[10].HeaderStringFormat);
            diagGridView.Columns[11].Header = GetString(diagGridView.Columns[11].HeaderStringFormat, diagGridView.Columns[11].HeaderStringFormat);
            diagGridView.Columns[12].Header = GetString(diagGridView.Columns[12].HeaderStringFormat, diagGridView.Columns[12].HeaderStringFormat);

            cbH2.Content = GetString("H2", "H2");
            cbCH4.Content = GetString("CH4", "CH4");
            cbC2H2.Content = GetString("C2H2", "C2H2");
            cbC2H4.Content = GetString("C2H4", "C2H4");
            cbC2H6.Content = GetString("C2H6", "C2H6");
            cbN2.Content = GetString("N2", "N2");
            cbO2.Content = GetString("O2", "O2");
            cbCO2.Content = GetString("CO2", "CO2");
            cbCO.Content = GetString("CO", "CO");
            cbSF6.Content = GetString("SF6", "SF6");
            cbWater.Content = GetString("Water", "Water");
            cbLoad.Content = GetString("Load", "Load");
            cbRS.Content = GetString("RS", "RS");
            cbOilTemp.Content = GetString("OilTemp", "Oil Temp");
            cbTDG.Content = GetString("TDG", "TDG");
            cbTDCG.Content = GetString("TDCG", "TDCG");
            cbTHCG.Content = GetString("THCG", "THCG");



            // Fault texts already shown are translated again from their stored fault types, so
            // changing the language updates them. Samples below every gas limit have no fault
            // types, so their texts are set again as CalculateDiagnostic sets them.
            foreach (var sample in samples)
            {
                if (!IsAnyGasLimitReached(sample))
                {
                    CalculateDiagnostic(sample);
                    continue;
                }
                sample.KeyGasFault = GetString(sample.KeyGasFaultType.ToString(), "Missing Resource");
                sample.DoernenburgFault = GetString(sample.DoernenburgFaultType.ToString(), "Missing Resource");
                sample.RogersGasRatiosFault = GetString(sample.RogersGasRatiosFaultType.ToString(), "Missing Resource");
                sample.IEC60599GasRatiosFault = GetString(sample.IEC60599GasRatiosFaultType.ToString(), "Missing Resource");
                sample.DuvalTriangleFault = GetString(sample.DuvalTriangleFaultType.ToString(), "Missing Resource");
                if (sample.IEEEConditionGases != null)
                {
                    sample.IEEEConditionFault = string.Format(GetString(sample.IEEEConditionType.ToString(), "Missing Resource"), sample.IEEEConditionGases);
                }
                else
                {
                    sample.IEEEConditionFault = GetString(sample.IEEEConditionType.ToString(), "Missing Resource");
                }
            }

            // Series titles are translated by SeriesId; InvalidatePlot then redraws the legend
            // with them.
            foreach (IDLineSeries serie in CalistoDataModel.Series)
            {
                serie.Title = GetString(serie.SeriesId, serie.SeriesId);
            }

            InvalidatePlot();

            // Without a monitor, the three info labels show the translated N/A.
            if (calisto == null)
            {
                lbModel2.Content = GetString("NotApplicable", "N/A");
                lbSerNb2.Content = GetString("NotApplicable", "N/A");
                lbMonTime2.Content = GetString("NotApplicable", "N/A");
            }
        }
        /// <summary>
        /// On a miss, TryGetValue sets its out value to null, so the fallback has to be assigned
        /// again.
        /// </summary>
        private string GetString(string id, string defaultVal)
        {
            string trans = defaultVal;
            if (!resources.TryGetValue(id, out trans))
            {
                trans = defaultVal;
            }
            return trans;
        }
        /// <summary>
        /// Reads every Res element of the language file into the dictionary, keyed by its id
        /// attribute, with the element's text as the value.
        /// </summary>
        private void LoadResources(string lang)
        {
            resources.Clear();
            try
            {
                using (var reader = XmlReader.Create(Path.Combine(resourceDir, lang + ".xml")))
                {
                    while (reader.Read())
                    {
                        if (reader.NodeType == XmlNodeType.Element && reader.Name == "Res")
                        {
                            try
                            {
                                // A duplicate id makes Add throw, and that exception is swallowed,
                                // so the first entry wins. A Res element without an id also throws
                                // and is skipped.
                                resources.Add(reader["id"], reader.ReadString());
                            }
                            catch
                            {

                            }
                        }
                    }
                }
            }
            catch
            {
            }
        }
        /// <summary>
        /// Returns the picker's date, or the default when nothing is selected. For example, an
        /// empty end picker yields the current time.
        /// </summary>
        private DateTime CreateDateTime(DatePicker date, DateTime defaultDt)
        {
            DateTime dt = defaultDt;
            if (date.SelectedDate.HasValue)
            {
                dt = date.SelectedDate.Value;
            }
            return dt;
        }
        /// <summary>
        /// With show true, the row opens to 42 pixels and shows the text in the given color.
        /// Without a color, it uses white on the dark theme and black on the light one. With show
        /// false, the row collapses. hideWait separately hides or shows the loading indicator.
        /// </summary>
        private void ShowMessageNotification(string text, bool show, System.Windows.Media.Color? color, bool hideWait)
        {
            if (show)
            {
                lbNotification.Content = text;
                if (!color.HasValue)
                {
                    color = _isDark ? Colors.White : Colors.Black;
                }
                lbNotification.Foreground = new SolidColorBrush(color.Value);
                notifRow.Height = new GridLength(42);
            }
            else
            {
                notifRow.Height = new GridLength(0);
            }

            if (hideWait)
            {
                ccLoading.Visibility = Visibility.Collapsed;
            }
            else
            {
                ccLoading.Visibility = Visibility.Visible;

            }
        }
        /// <summary>
        /// Runs on the UI thread. The sample is already in the samples list; here it is diagnosed,
        /// listed and plotted.
        /// </summary>
        private void AddItem(Sample sample)
        {
            CalculateDiagnostic(sample);
            sampleView.Items.Add(sample);
            diagView.Items.Add(sample);

            AddSampleToChart(sample);
            // Redraws only while the Trends tab is selected. tabControl1_SelectionChanged redraws
            // when that tab is opened.
            if (this.tabControl1.SelectedIndex == 2)
            {
                InvalidatePlot();
            }
            // The count shown is the number of rows in the sample list.
            lbSampleCount.Text = sampleView.Items.Count.ToString();
        }

        /// <summary>
        /// Creates the 17 value collections, registers each in seriesColl and attaches each to a
        /// series. CreateModel must run once, because a second run would add the collections to
        /// seriesColl again.
        /// </summary>
        private PlotModel CreateModel()
        {
            var model = new PlotModel();

            H2 = new Collection<DateValue>();
            seriesColl.Add(H2);

            CH4 = new Collection<DateValue>();
            seriesColl.Add(CH4);

            C2H2 = new Collection<DateValue>();
            seriesColl.Add(C2H2);

            C2H4 = new Collection<DateValue>();
            seriesColl.Add(C2H4);

            C2H6 = new Collection<DateValue>();
            seriesColl.Add(C2H6);

            O2 = new Collection<DateValue>();
            seriesColl.Add(O2);

            N2 = new Collection<DateValue>();
            seriesColl.Add(N2);

            CO = new Collection<DateValue>();
            seriesColl.Add(CO);

            CO2 = new Collection<DateValue>();
            seriesColl.Add(CO2);

            Water = new Collection<DateValue>();
            seriesColl.Add(Water);

            SF6 = new Collection<DateValue>();
            seriesColl.Add(SF6);

            TDG = new Collection<DateValue>();
            seriesColl.Add(TDG);

            TDCG = new Collection<DateValue>();
            seriesColl.Add(TDCG);

            THCG = new Collection<DateValue>();
            seriesColl.Add(THCG);

            Load = new Collection<DateValue>();
            seriesColl.Add(Load);

            RS = new Collection<DateValue>();
            seriesColl.Add(RS);

            OilTemp = new Collection<DateValue>();
            seriesColl.Add(OilTemp);

            // Create Series
            CreateSeries(model, "H2", ScottPlot.Color.FromSDColor(Color.Red), H2, cbH2);
            // The order of CreateSeries calls sets the order of the series and of the legend
            // entries: gases first, then load, RS and oil temperature, then the three totals.
            CreateSeries(model, "CH4", ScottPlot.Color.FromSDColor(Color.Brown), CH4, cbCH4);
            CreateSeries(model, "C2H2", ScottPlot.Color.FromSDColor(Color.Yellow), C2H2, cbC2H2);
            CreateSeries(model, "C2H4", ScottPlot.Color.FromSDColor(Color.Purple), C2H4, cbC2H4);
            CreateSeries(model, "C2H6", ScottPlot.Color.FromSDColor(Color.Blue), C2H6, cbC2H6);
            CreateSeries(model, "O2", ScottPlot.Color.FromSDColor(Color.Green), O2, cbO2);
            CreateSeries(model, "N2", ScottPlot.Color.FromSDColor(Color.Silver), N2, cbN2);
            CreateSeries(model, "CO", ScottPlot.Color.FromSDColor(Color.Orange), CO, cbCO);
            CreateSeries(model, "CO2", ScottPlot.Color.FromSDColor(Color.DeepPink), CO2, cbCO2);
            CreateSeries(model, "Water", ScottPlot.Color.FromSDColor(Color.Lime), Water, cbWater);
            CreateSeries(model, "SF6", ScottPlot.Color.FromSDColor(Color.DarkTurquoise), SF6, cbSF6);

            CreateSeries(model, "Load", ScottPlot.Color.FromSDColor(Color.Tomato), Load, cbLoad);
            CreateSeries(model, "RS", ScottPlot.Color.FromSDColor(Color.Black), RS, cbRS);
            CreateSeries(model, "OilTemp", ScottPlot.Color.FromSDColor(Color.Firebrick), OilTemp, cbOilTemp);

            CreateSeries(model, "TDG", ScottPlot.Color.FromSDColor(Color.MediumSeaGreen), TDG, cbTDG);
            CreateSeries(model, "TDCG", ScottPlot.Color.FromSDColor(Color.MediumVioletRed), TDCG, cbTDCG);
            CreateSeries(model, "THCG", ScottPlot.Color.FromSDColor(Color.DarkOrchid), THCG, cbTHCG);

            return model;
        }
        /// <summary>
        /// Points refers to the same collection object, so values added later appear at the next
        /// InvalidatePlot. The initial visibility comes from the checkbox state, and an unset
        /// checkbox counts as hidden.
        /// </summary>
        private void CreateSeries(PlotModel model, string name, ScottPlot.Color color, Collection<DateValue> collection, CheckBox box)
        {
            var serie = new IDLineSeries()
            {
                StrokeThickness = 2,
                MarkerSize = 1,
                Points = collection,
                Color = color,
                MarkerFill = color,
                Title = GetString(name, name),
                SeriesId = name,
                IsVisible = box.IsChecked ?? false
            };
            model.Series.Add(serie);
        }
        /// <summary>
        /// Rebuilds the plot from scratch: it clears everything and adds one scatter per visible
        /// series. Every redraw copies the points into new arrays.
        /// </summary>
        void InvalidatePlot()
        {
            chart.Plot.Clear();

            foreach (IDLineSeries serie in CalistoDataModel.Series)
            {
                if (serie.IsVisible)
                {
                    var dates = serie.Points.Select(x => x.Date).ToArray();
                    var values = serie.Points.Select(x => x.Value).ToArray();
                    var scatter = chart.Plot.Add.Scatter(dates, values, serie.Color);
                    scatter.LegendText = serie.Title;
                }
            }

            chart.Plot.Axes.Title.Label.Text = CalistoDataModel.Title;
            // The bottom axis is formatted as dates, because the x values are DateTime.
            chart.Plot.Axes.DateTimeTicksBottom();

            chart.Refresh();
        }
        /// <summary>
        /// Limits: H2 50, CH4 38, C2H2 3, C2H4 38, C2H6 38, CO 350, CO2 3500; a missing gas counts
        /// as below its limit.
        /// </summary>
        private static bool IsAnyGasLimitReached(Sample sample)
        {
            // Comparisons with a null value are false. For example, H2 49.9 with C2H2 3 returns
            // true because of C2H2, and a sample with all gases null returns false.
            return sample.H2 >= 50 || sample.CH4 >= 38 || sample.C2H2 >= 3 || sample.C2H4 >= 38 || sample.C2H6 >= 38 || sample.CO >= 350 || sample.CO2 >= 3500;
        }
        /// <summary>
        /// Stores both the fault type and its translated text for each method. The stored types let
        /// SetResources translate the texts again later.
        /// </summary>
        private void CalculateDiagnostic(Sample sample)
        {
            // Full diagnostics run only when at least one gas reaches its limit. Otherwise every
            // method reports "No Exceeded Limit" and IEEE Condition 1.
            if (IsAnyGasLimitReached(sample))
            {
                // probDGA is true only when H2, C2H6, CH4, C2H2 and C2H4 are all present.
                var probDGA = sample.H2 != null && sample.C2H6 != null && sample.CH4 != null && sample.C2H2 != null && sample.C2H4 != null;

                // A missing calculated TDCG is passed as 0.
                sample.KeyGasFaultType = diagnosticTool.GetKeyGasFault(true, probDGA, sample.H2, sample.C2H6, sample.CH4, sample.C2H2, sample.C2H4, sample.CO, sample.CalculatedTDCG ?? 0, false, false);
                sample.KeyGasFault = GetString(sample.KeyGasFaultType.ToString(), "Missing Resource");

                // Each ratio is null when its denominator is null or zero, because the comparison
                // with 0 is then false. For example, H2 100 and CH4 20 give CH4/H2 = 0.2, while H2
                // 0 gives null.
                sample.DoernenburgFaultType = diagnosticTool.GetDoernenburgRatioFault(
                    sample.H2,
                    sample.CH4,
                    sample.C2H2,
                    sample.C2H4,
                    sample.C2H6,
                    sample.CO,
                    sample.H2 > 0 ? sample.CH4 / sample.H2 : null,
                    sample.C2H4 > 0 ? sample.C2H2 / sample.C2H4 : null,
                    sample.CH4 > 0 ? sample.C2H2 / sample.CH4 : null,
                    sample.C2H2 > 0 ? sample.C2H6 / sample.C2H2 : null);

                sample.DoernenburgFault = GetString(sample.DoernenburgFaultType.ToString(), "Missing Resource");

                // Rogers and IEC 60599 receive the same three ratios: CH4/H2, C2H2/C2H4 and
                // C2H4/C2H6.
                sample.RogersGasRatiosFaultType = diagnosticTool.FindRogersRatioFaultType(
                    sample.H2 > 0 ? sample.CH4 / sample.H2 : null,
                    sample.C2H4 > 0 ? sample.C2H2 / sample.C2H4 : null,
                    sample.C2H6 > 0 ? sample.C2H4 / sample.C2H6 : null);

                sample.RogersGasRatiosFault = GetString(sample.RogersGasRatiosFaultType.ToString(), "Missing Resource");

                sample.IEC60599GasRatiosFaultType = diagnosticTool.FindIEC60599FaultType(
                    sample.H2 > 0 ? sample.CH4 / sample.H2 : null,
                    sample.C2H4 > 0 ? sample.C2H2 / sample.C2H4 : null,
                    sample.C2H6 > 0 ? sample.C2H4 / sample.C2H6 : null);

                sample.IEC60599GasRatiosFault = GetString(sample.IEC60599GasRatiosFaultType.ToString(), "Missing Resource");

                // The selected indices of the transformer and oil lists are cast directly to the
                // Duval enums, so the item order must match the enum order. Only the first
                // returned zone is kept.
                var duvalTriangle = diagnosticTool.GetDuvalZone(sample.H2, sample.C2H6, sample.CH4, sample.C2H2, sample.C2H4, false, false, true, (DuvalEquipmentType)cbTransformerType.SelectedIndex, (DuvalOilType)cbOilType.SelectedIndex);

                sample.DuvalTriangleFaultType = duvalTriangle[0];
                sample.DuvalTriangleFault = GetString(sample.DuvalTriangleFaultType.ToString(), "Missing Resource");

                // The IEEE condition takes non-null values, so missing gases count as 0.
                var h2 = sample.H2 ?? 0;
                var ch4 = sample.CH4 ?? 0;
                var c2h2 = sample.C2H2 ?? 0;
                var c2h4 = sample.C2H4 ?? 0;
                var c2h6 = sample.C2H6 ?? 0;
                var co = sample.CO ?? 0;
                var co2 = sample.CO2 ?? 0;

                sample.IEEEConditionType = diagnosticTool.GetIEEE57104Condition(h2, ch4, c2h2, c2h4, c2h6, co, co2, sample.CalculatedTDCG ?? 0, out string conditionGases);
                sample.IEEEConditionGases = conditionGases;
                // When gases are reported, the translated text is used as a format string with
                // those gases as {0}.
                if (conditionGases != null)
                {
                    sample.IEEEConditionFault = string.Format(GetString(sample.IEEEConditionType.ToString(), "Missing Resource"), conditionGases);
                }
                else
                {
                    sample.IEEEConditionFault = GetString(sample.IEEEConditionType.ToString(), "Missing Resource");
                }
            }
            else
            {
                // All five method texts get the same "No Exceeded Limit" text.
                sample.KeyGasFault = sample.DoernenburgFault = sample.RogersGasRatiosFault = sample.IEC60599GasRatiosFault = sample.DuvalTriangleFault = GetString("NoExLimit", "No Exceeded Limit");
                sample.IEEEConditionFault = GetString(IEEEConditionType.Condition1.ToString(), "Condition 1");
            }
        }
        /// <summary>
        /// Writes the value in current-culture format followed by the list separator. A null value
        /// writes only the separator, leaving an empty cell.
        /// </summary>
        private void AppendValue(StringBuilder builder, double? value)
        {
            if (value != null)
            {
                builder.Append(value.Value.ToString());
                builder.Append(Thread.CurrentThread.CurrentCulture.TextInfo.ListSeparator);
            }
            else
            {
                builder.Append(Thread.CurrentThread.CurrentCulture.TextInfo.ListSeparator);
            }
        }
        /// <summary>
        /// Non-null text is wrapped in double quotes so that separators inside it don't split the
        /// cell.
        /// </summary>
        private void AppendValue(StringBuilder builder, string value)
        {
            if (value != null)
            {
                builder.Append("\"" + value + "\"");
                builder.Append(Thread.CurrentThread.CurrentCulture.TextInfo.ListSeparator);
            }
            else
            {
                builder.Append(Thread.CurrentThread.CurrentCulture.TextInfo.ListSeparator);
            }
        }
        /// <summary>
        /// Adds the sample's date with each of its 17 values to the matching collection. The sample
        /// lists and the CSV export still keep the original values.
        /// </summary>
        private void AddSampleToChart(Sample sample)
        {
            AddDataToSeries(sample.SampledDate, sample.H2, H2);
            AddDataToSeries(sample.SampledDate, sample.CH4, CH4);
            AddDataToSeries(sample.SampledDate, sample.C2H2, C2H2);
            AddDataToSeries(sample.SampledDate, sample.C2H4, C2H4);
            AddDataToSeries(sample.SampledDate, sample.C2H6, C2H6);
            AddDataToSeries(sample.SampledDate, sample.O2, O2);
            AddDataToSeries(sample.SampledDate, sample.N2, N2);
            AddDataToSeries(sample.SampledDate, sample.CO, CO);
            AddDataToSeries(sample.SampledDate, sample.CO2, CO2);
            AddDataToSeries(sample.SampledDate, sample.Water, Water);
            AddDataToSeries(sample.SampledDate, sample.SF6, SF6);
            AddDataToSeries(sample.SampledDate, sample.TDG, TDG);
            AddDataToSeries(sample.SampledDate, sample.TDCG, TDCG);
            AddDataToSeries(sample.SampledDate, sample.THCG, THCG);

            AddDataToSeries(sample.SampledDate, sample.Load, Load);
            AddDataToSeries(sample.SampledDate, sample.RelativeSaturation, RS);
            AddDataToSeries(sample.SampledDate, sample.TopOilTemperature, OilTemp);
        }
        /// <summary>
        /// The header text is translated. A null separator marks the last column.
        /// </summary>
        private void AppendHeader(StringBuilder builder, string name, string sep)
        {
            if (sep != null)
            {
                builder.AppendFormat(GetString(name, name) + sep);
            }
            else
            {
                builder.AppendFormat(GetString(name, name));
            }
        }

        /// <summary>
        /// Null values add no point, so a series can have fewer points than there are samples. A
        /// zero or negative value is stored as 0.1; for example, -2 and 0 both become 0.1, and 12.5
        /// stays 12.5.
        /// </summary>
        private void AddDataToSeries(DateTime date, double? value, Collection<DateValue> coll)
        {
            if (value != null)
            {
                if (value <= 0)
                {
                    value = 0.1;
                }

                coll.Add(new DateValue
                {
                    Date = date,
                    Value = value.Value
                });
            }
        }

        private void cbCalistoType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectionChanged can fire while InitializeComponent is still running, before the
            // named panels exist. The null check skips that call.
            if (spPassword == null)
                return;

            // Index 0 selects the legacy monitor, which uses a port and a connection type. Any
            // other index selects CR9, which uses a username and password.
            if (cbCalistoType.SelectedIndex == 0)
            {
                spPassword.Visibility = Visibility.Collapsed;
                spUserName.Visibility = Visibility.Collapsed;
                spConnType.Visibility = Visibility.Visible;
                spCalistoPort.Visibility = Visibility.Visible;

                isLegacyCalisto = true;
            }
            else
            {
                spPassword.Visibility = Visibility.Visible;
                spUserName.Visibility = Visibility.Visible;
                spConnType.Visibility = Visibility.Collapsed;
                spCalistoPort.Visibility = Visibility.Collapsed;

                isLegacyCalisto = false;
            }

        }

        private void tabControl1_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Redraws when the Trends tab is opened, since AddItem redraws only while that tab is
            // shown.
            var selectedTab = (sender as TabControl).SelectedItem as TabItem;
            if (selectedTab.Name == "tbTrends")
            {
                this.InvalidatePlot();
            }
        }

        /// <summary>
        /// current walks backward from the end date in FetchData; start is the lower bound, and
        /// endTime keeps the end date for GetSampleBefore. All three are set in OnConnect.
        /// </summary>
        DateTime current;
        DateTime start;
        DateTime endTime;
    }
}

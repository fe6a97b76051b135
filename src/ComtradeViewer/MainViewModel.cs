/*
 * Loads a COMTRADE recording picked by the user and turns it into one OxyPlot chart per channel,
 * plus a list of header rows, both exposed as observable collections for binding. The file-open
 * command works out the configuration/data pair, or a single .cff, and passes both paths to
 * LoadFile. LoadFile first checks the configuration text's character set, then parses the schema,
 * builds one chart per analog and digital channel, and fills them sample by sample. The X axes of
 * all charts share one handler guarded by a flag, so zooming any chart moves the others to the
 * same range. Init must be given the window before any command runs, because loading and message
 * boxes use it. The window-loaded command reads a license and shuts the application down when it
 * cannot be read or has expired.
 */
using System;
using Microsoft.Win32;
using MVVM;
using System.Windows.Input;
using Gemstone.COMTRADE;
using Gemstone.IO.StreamExtensions;
using OxyPlot;
using OxyPlot.Series;
using OxyPlot.Axes;
using System.Windows.Media;
using Ude;
using Ude.Core;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using test;

namespace ComtradeViewer
{
    public class MainViewModel : ObservableObject
    {
        private DelegateCommand _CmdFileOpen;
        private DelegateCommand _CmdCloseApp;
        private DelegateCommand _CmdShowAboutDlg;
        private DelegateCommand _CmdWndLoaded;
        private ObservableCollection<Model> _Models = new ObservableCollection<Model>();
        private IMainWindow _iMainWindow;
        /// <summary>
        /// Set while the shared X-axis handler zooms the other charts. Their own AxisChanged events
        /// see it and return, which keeps the sync from recursing through every chart.
        /// </summary>
        private bool isInternalChange;

        /// <summary>
        /// Each command is created on first access and cached in its backing field, so bindings
        /// always get the same instance.
        /// </summary>
        public ICommand CmdWndLoaded => _CmdWndLoaded ?? (_CmdWndLoaded = new DelegateCommand(CmdWndLoaded_Executed));
        public ICommand CmdFileOpen => _CmdFileOpen ?? (_CmdFileOpen = new DelegateCommand(CmdFileOpen_Executed));
        public ICommand CmdCloseApp => _CmdCloseApp ?? (_CmdCloseApp = new DelegateCommand(CmdCloseApp_Executed));
        public ICommand CmdShowAboutDlg => _CmdShowAboutDlg ?? (_CmdShowAboutDlg = new DelegateCommand(CmdShowAboutDlg_Executed));
        /// <summary>
        /// One entry per channel in schema order, analog channels first and digital after; the read
        /// loop relies on this order to match Values indexes to charts.
        /// </summary>
        public ObservableCollection<Model> Models => _Models;
        public ObservableCollection<Param> Params { get; set; } = new ObservableCollection<Param>();

        public MainViewModel() { }

        /// <summary>
        /// Must run before any command that loads a file or shows a message box, since those
        /// dereference _iMainWindow.
        /// </summary>
        public void Init(IMainWindow a_mainWnd)
        {
            _iMainWindow = a_mainWnd;
        }

        /// <summary>
        /// Returns the failure as an Exception instead of throwing it; null means the whole file
        /// loaded. For a .cff the same path arrives as both arguments.
        /// </summary>
        private Exception LoadFile(string a_fileDat, string a_fileCfg)
        {
            // Both the undetected case and the wrong-charset case return this same
            // unsupported-encoding error.
            Exception getExc() {
                return new Exception("Неподдерживаемая кодировка файла.\nПоддерживаемые кодировки: UTF-8, ASCII");
            }
            using (FileStream sm = File.OpenRead(a_fileCfg)) {
                CharsetDetector insp = new CharsetDetector();
                byte[] bffr = new byte[32768]; // Размер буфера выбран наугад
                // Only up to the first 32768 bytes of the configuration file are sampled for
                // detection.
                long actLen = Math.Min(sm.Length, bffr.Length);
                sm.ReadAll(bffr, 0, (int) actLen);
                // When the pattern held in CffCnv._ptrnCfgEnd is found, the buffer is cut to the
                // bytes before it, so only that leading part reaches the detector; a result of -1
                // leaves the sample whole.
                int iEnd = CffCnv.IndexOfPatternSafe(bffr, CffCnv._ptrnCfgEnd, 0);
                if (iEnd != -1) {
                    Array.Resize(ref bffr, iEnd);
                }
                insp.Feed(bffr, 0, bffr.Length);
                insp.DataEnd();
                // Rejection happens before anything is cleared, so a file with the wrong encoding
                // leaves the current charts in place.
                if (insp.Charset == null) {
                    return getExc();
                } else if (insp.Charset != "UTF-8" && insp.Charset != "ASCII") {
                    return getExc();
                }
            }
            // The old charts are dropped and the scroll viewer reset before parsing, so a parse
            // failure leaves the chart list empty.
            _Models.Clear();
            _iMainWindow.ResetChartScrollViewer();
            var (parser, exc)  = ParseComtradeFile(a_fileDat, a_fileCfg);
            if (exc != null) {
                return exc;
            }
            var schema = parser.Schema;
            // Only the first sample-rate entry is used. At 1000 Hz the step is 0.001 s; with no
            // rate list the step falls back to 0.020 s and the rate row stays empty.
            var sr = schema.SampleRates?[0].Rate;
            var sampleTime = sr.HasValue ? 1.0 / sr.Value : 0.020;
            var smplRtStr = sr.HasValue ? $"{sr.Value}" : string.Empty;
            // Загрузка данных о файле
            Params.Clear();
            // Values are turned into text with the thread culture, which ParseComtradeFile has
            // just set to en-US.
            Params.Add(new Param() { Name = "Имя устройства", Val = schema.DeviceID });
            Params.Add(new Param() { Name = "Имя станции", Val = schema.StationName });
            Params.Add(new Param() { Name = "Частота сети", Val = schema.NominalFrequency.ToString() });
            Params.Add(new Param() { Name = $"Частота дискретизации, Гц", Val = smplRtStr });
            Params.Add(new Param() { Name = "Время события", Val = schema.TriggerTime.ToString() });
            Params.Add(new Param() { Name = "Время начала записи", Val = schema.StartTime.ToString() });
            Params.Add(new Param() { Name = "Количество аналоговых каналов", Val = schema.TotalAnalogChannels.ToString() });
            Params.Add(new Param() { Name = "Количество цифровых каналов", Val = schema.DigitalChannels.Length.ToString() });
            Params.Add(new Param() { Name = "Количество значений в канале", Val = schema.TotalSamples.ToString() });
            Params.Add(new Param() { Name = "Тип файла", Val = schema.FileType.ToString() });
            Params.Add(new Param() { Name = "Версия файла", Val = $"{schema.Version}" });
            // Загрузка данных 
            var xVal = 0.0;
            // Chart index runs over the analog channels first and then the digital ones. With 3
            // analog and 2 digital channels, indexes 0–2 are analog and 3–4 are digital.
            int chlnCnt = parser.Schema.AnalogChannels.Length + parser.Schema.DigitalChannels.Length;
            // Total X span in seconds. For example, a 0.001 s step × 5000 samples gives 5, which
            // becomes the hard axis limit so panning stays inside the recording.
            double chartWidth = sampleTime * schema.TotalSamples;
            // Holds one counter per analog channel: how many samples lie within 0.0001 above a
            // whole number.
            List<int> wholeValCnt = new List<int>(parser.Schema.AnalogChannels.Length);
            for (var chlnIndx = 0; chlnIndx < chlnCnt; chlnIndx++) {
                PlotModel plotModel = new PlotModel();
                LineSeries series1 = new LineSeries();
                plotModel.Series.Add(series1);
                var xAxis = new LinearAxis() { Position = AxisPosition.Bottom };
                xAxis.AbsoluteMinimum = 0;
                xAxis.AbsoluteMaximum = chartWidth;
                // Every chart's X axis gets this handler. When one axis changes, its actual range
                // is copied onto axis 0, the X axis added first, of every model, and the changed
                // ones are redrawn without updating data.
                xAxis.AxisChanged += (object s, AxisChangedEventArgs e) => {
                    if (isInternalChange) {
                        return;
                    }
                    isInternalChange = true;
                    LinearAxis axis = s as LinearAxis;
                    foreach (Model model in Models) {
                        Axis a = model.PlotModel.Axes[0];
                        double acMinx = axis.ActualMinimum;
                        double acMaxx = axis.ActualMaximum;
                        // Charts already at that range are skipped, including the one that raised
                        // the event, to avoid needless redraws.
                        if (acMinx != a.ActualMinimum || acMaxx != a.ActualMaximum) {
                            a.Zoom(acMinx, acMaxx);
                            model.PlotModel.InvalidatePlot(false);
                        }
                    }
                    isInternalChange = false;
                };
                plotModel.Axes.Add(xAxis);
                var yAxis = new LinearAxis() { Position = AxisPosition.Right };
                plotModel.Axes.Add(yAxis);
                // задайте минимальный и максимальный масштаб по оси Y
                if (chlnIndx < parser.Schema.AnalogChannels.Length) {
                    AnalogChannel ac = parser.Schema.AnalogChannels[chlnIndx];
                    var unitStr = !string.IsNullOrEmpty(ac.Units) ? ", " + ac.Units : string.Empty;
                    plotModel.Title = ac.Name + unitStr;
                    yAxis.AbsoluteMinimum = ac.MinValue < 0 ? ac.MinValue : 0;
                    yAxis.Minimum = ac.MinValue < 0 ? ac.MinValue : 0;
                    yAxis.AbsoluteMaximum = ac.MaxValue + Math.Abs(ac.MaxValue) * 0.1;
                    // Both limits negative, e.g. min -1, max -5: the top would be -4.5 under -1,
                    // so the limits become -5..-1.
                    if (yAxis.AbsoluteMaximum < yAxis.AbsoluteMinimum) {
                        if (yAxis.AbsoluteMinimum  < 0) {
                            yAxis.AbsoluteMaximum = yAxis.AbsoluteMinimum;
                            yAxis.AbsoluteMinimum = ac.MaxValue;
                        } else {
                            yAxis.AbsoluteMaximum = yAxis.AbsoluteMaximum + yAxis.AbsoluteMinimum;
                        }
                    }
                    // A flat range, such as min 0 with max 0, would have zero height, so the top
                    // is raised by 1.
                    if (yAxis.AbsoluteMinimum == yAxis.AbsoluteMaximum) {
                        yAxis.AbsoluteMaximum += 1;
                    }
                    // Major step is half the maximum's magnitude, rounded to a whole number; max
                    // 10 gives 5 and a minor step of 1 (1.25 rounded). A step that rounds to 0,
                    // such as max 0.8, becomes NaN, which OxyPlot takes as choose automatically.
                    yAxis.MajorStep = Math.Round(Math.Abs(ac.MaxValue / 2),0);
                    if (yAxis.MajorStep == 0) {
                        yAxis.MajorStep = Double.NaN;
                    }
                    yAxis.MinorStep = Math.Round(Math.Abs(yAxis.MajorStep / 4), 0);
                    if (yAxis.MinorStep == 0) {
                        yAxis.MinorStep = Double.NaN;
                    }
                    // Adds this channel's counter, so the wholeValCnt index equals the analog
                    // channel index.
                    wholeValCnt.Add(0);
                } else {
                    // The digital index is offset by the analog count; with 4 analog channels,
                    // chart 4 shows digital channel 0. Values are drawn against a fixed 0..1 axis
                    // with headroom to 1.1 and a thicker line.
                    DigitalChannel dc = parser.Schema.DigitalChannels[chlnIndx - parser.Schema.AnalogChannels.Length];
                    plotModel.Title = dc.Name ?? "";
                    yAxis.AbsoluteMinimum = 0;
                    yAxis.AbsoluteMaximum = 1.1;
                    yAxis.Maximum = 1;
                    yAxis.Minimum = 0;
                    yAxis.MajorStep = 1;
                    yAxis.MinorStep = 1;
                    yAxis.AxislineThickness = 0.5;
                    series1.StrokeThickness = 3;
                }
                // Each chart gets its own controller.
                var plotController = new PlotController();
                _Models.Add(new Model() { PlotModel = plotModel, PlotController = plotController });
            }
            // Чтение данных
            try {
                // Each ReadNext call loads one sample. Its Values are ordered like the charts, and
                // X advances by one sample step per sample.
                while (parser.ReadNext()) {
                    var values = parser.Values; // значения текущего отсчета
                    for (var chlnIndx = 0; chlnIndx < chlnCnt; chlnIndx++) {
                        LineSeries chrt = _Models[chlnIndx].PlotModel.Series[0] as LineSeries;
                        // Values above 0.0001 are rounded to 4 decimals, so 3.14159 becomes
                        // 3.1416; zero and negative values are kept as read.
                        var dblVal = values[chlnIndx] > 0.0001 ? Math.Round(values[chlnIndx], 4) : values[chlnIndx];
                        chrt.Points.Add(new DataPoint(xVal, dblVal));
                        if (chlnIndx < schema.AnalogChannels.Length) {
                            // Fractional parts under 0.0001 count as whole: 5.00003 counts,
                            // 4.99999 does not.
                            if (dblVal - Math.Floor(dblVal) < 0.0001) {
                                wholeValCnt[chlnIndx]++;
                            }
                        }
                    }
                    xVal += sampleTime;
                }
            } catch (Exception ex) {
                // A read error returns with the charts partly filled; CmdFileOpen_Executed clears
                // them.
                return ex;
            } finally {
                // The data files are closed on both success and failure.
                parser.CloseFiles();
            }
            return null;
        }

        /// <summary>
        /// Runs the license checks first; each failing check shows an error, calls Shutdown and
        /// returns before the charts are redrawn.
        /// </summary>
        private void CmdWndLoaded_Executed()
        {
            // Picks the Russian noun form for a count. When the last two digits are 5–19, the
            // plural form is used. Otherwise the last digit decides: 1 takes nominativ, 2–4 take
            // genetiv, and 0 or 5–9 take plural. For example, 21 gives nominativ, 23 gives
            // genetiv, and 12 gives plural.
            string getDaysText(int number, string nominativ, string genetiv, string plural) {
                int[] cases = new int[] { 2, 0, 1, 1, 1, 2 };
                string[] forms = new string[] { nominativ, genetiv, plural };
                return forms[number % 100 > 4 &&
                           number % 100 < 20 ? 2 : cases[number % 10 < 5 ? number % 10 : 5]];
            }
            var (lcnsParams, err) = App.ReadLicense();
            if (err != null) {
                string errTxt = "Ошибка чтения файла лицензии. Приложение будет закрыто\n";
                MessageBox.Show(_iMainWindow.Window, errTxt, "Ошибка", MessageBoxButton.OK, MessageBoxImage.Error);
                Application.Current.Shutdown();
                return;
            }
            // Shuts down when the end date is before today, or when
            // LcnsMngr.DetectClockManipulation returns true for that date with 100 as its second
            // argument.
            if (lcnsParams.EndData < DateTime.Now.Date || LcnsMngr.DetectClockManipulation(lcnsParams.EndData, 100)) {
                string errTxt = "Время пробного периода истекло. Приложение будет закрыто\n";
                MessageBox.Show(_iMainWindow.Window, errTxt, "Ошибка", MessageBoxButton.OK, MessageBoxImage.Error);
                Application.Current.Shutdown();
                return;
            }
            if (lcnsParams.LicenseType == "Триал") {
                // Counts today as a day. An end of tomorrow 00:00 seen at noon is 0 whole days
                // plus 1, giving 1.
                int days = (lcnsParams.EndData - DateTime.Now).Days + 1;
                string daysTxt = getDaysText(days, "день", "дня", "дней");
                string errTxt = $"До окончания пробного периода остается: {days} {daysTxt}\n";
                MessageBox.Show(_iMainWindow.Window, errTxt, "Предупреждение", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            // Redraws any charts that already exist, updating their data.
            foreach (Model chrt in _Models) {
                chrt.PlotModel.InvalidatePlot(true);
            }
        }
        /// <summary>
        /// A .cff file holds both parts and is passed as both paths. Picking a .cfg or .dat instead
        /// requires the file with the same name and the other extension in the same folder.
        /// </summary>
        private void CmdFileOpen_Executed()
        {
            OpenFileDialog dlg = new OpenFileDialog() { DefaultExt = ".cff" };
            dlg.Filter = "COMTRADE документы (.cff,cfg,dat|*.cff;*.cfg;*.dat";
            if (dlg.ShowDialog() != true) {
                return;
            }
            Exception exc = null;
            var extntn = Path.GetExtension(dlg.FileName).ToLowerInvariant();
            if (extntn == ".cff") {
                exc = LoadFile(dlg.FileName, dlg.FileName);
            } else {
                // For example, rec.dat pairs with rec.cfg, and rec.cfg pairs with rec.dat.
                string pairExt = extntn == ".cfg" ? ".dat" : ".cfg";
                var pairFile = Path.ChangeExtension(dlg.FileName, pairExt);
                if (File.Exists(pairFile) == false) {
                    string txt = $"Отсутствует файл:\n{pairFile}";
                    MessageBox.Show(_iMainWindow.Window, txt, "Ошибка", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }
                // The data path always goes first and the configuration path second, whichever of
                // the two was picked.
                exc = LoadFile(extntn == ".dat" ? dlg.FileName : pairFile, extntn == ".cfg" ? dlg.FileName : pairFile);
            }
            if (exc != null) {
                // Removes any charts built and parameters listed before the failure.
                _Models.Clear();
                Params.Clear();
                var txt = $"Ошибка загрузки файла:\n{dlg.FileName}\n\n{exc.Message}";
                MessageBox.Show(_iMainWindow.Window, txt, "Ошибка", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void CmdCloseApp_Executed() => Application.Current.MainWindow.Close();

        private void CmdShowAboutDlg_Executed()
        {
            // The dialog gets the license parameters from App and opens centered over the main
            // window, which owns it.
            AboutDlg dlg = new AboutDlg(App.GetLcnsParams()) { 
                WindowStartupLocation = WindowStartupLocation.CenterOwner, Owner = Application.Current.MainWindow };
            dlg.ShowDialog();
        }

        /// <summary>
        /// Sets the calling thread's culture to en-US, which stays in force after return and shapes
        /// number and date text on that thread. The data file goes to the Parser, and the
        /// configuration path goes to the Schema constructor with true as its second argument.
        /// </summary>
        private static (Parser, Exception) ParseComtradeFile(string a_fileDat, string a_fileCfg)
        {
            // Загрузка схемы файла
            Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("en-US");
            var parser = new Parser() { FileName = a_fileDat };
            try {
                parser.OpenFiles();
                // The schema is attached after the data file is opened; an error in either closes
                // the data file and returns no parser.
                parser.Schema = new Schema(a_fileCfg, true);
                return (parser, null);
            } catch (Exception ex) {
                parser.CloseFiles();
                return (null, ex);
            }
        }

        /// <summary>
        /// Pairs a chart with its controller for binding; one instance per channel.
        /// </summary>
        public class Model
        {
            public PlotModel PlotModel { get; set; }
            public IPlotController PlotController { get; set; }
        }

        /// <summary>
        /// One name/value row of the file details list.
        /// </summary>
        public class Param
        {
            public string Name { get; set; }
            public string Val { get; set; }
        }

        /// <summary>
        /// IsActive raises change notification only when its value actually changes, while
        /// Background raises it on every assignment.
        /// </summary>
        public class LegendItem : ObservableObject
        {
            private bool _isActive;
            private Brush _Background;

            public string Title { get; set; }

            public bool IsActive {
                get => _isActive;
                set {
                    if (_isActive != value) {
                        _isActive = value;
                        RaisePropertyChanged("IsActive");
                    }
                }
            }
            public Brush Background {
                get => _Background;
                set {
                    _Background = value;
                    RaisePropertyChanged("Background");
                }
            }
        }
    }
}

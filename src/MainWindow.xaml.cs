/*
 * Holds the main window's shared state and starts its setup. The constructor only builds the
 * XAML-declared elements. Window_Loaded then runs the initialization steps in a fixed order, with
 * isInitializing raised for the whole sequence. The fields cover radar traffic over UDP and two
 * serial ports, a worker thread and a timer, calibration and test accumulators, and the
 * collections behind the scan, diagnostic and parameter views. Because of the timer and the thread
 * fields, some of this state can be reached off the UI thread, so any control update made from
 * there must be marshalled through the Dispatcher.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.IO;
using System.Windows.Threading;
using System.Net;
using System.Net.Sockets;
using CaltaRix.Models;
using System.Windows.Media.Effects;
using System.Xml.Serialization;
using RadarSampling;
using System.Diagnostics;
using System.IO.Ports;
using CaltaRix.Controls;
using CaltaRix.Common;

namespace CaltaRix
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window
    {

        /// <summary>
        /// Interval is 100 milliseconds. A System.Timers.Timer starts disabled and raises Elapsed
        /// on a thread-pool thread, so a handler that changes WPF controls has to go through the
        /// Dispatcher rather than touch them directly.
        /// </summary>
        private System.Timers.Timer timer = new System.Timers.Timer(100);

        private MyDelegate myDelegate;
        /// <summary>
        /// Keeps the handle of an operation queued on the Dispatcher, which can later be waited on,
        /// aborted or checked for its status.
        /// </summary>
        private DispatcherOperation dispatcherOperation;

        private double scale = 0.02;
        private Point origin = new Point(0, 0);

        private DrawingVisual dv = new DrawingVisual();

        private Thread recvSendThread;

        Radar_Driver radarDriver = new Radar_Driver();

        bool bBreak = false;
        bool backBreak = false;

        int counter = 0;
        /// <summary>
        /// The main and the Back paths each get their own 2048-byte buffer and their own set of
        /// counters below, so they never write into the same storage.
        /// </summary>
        byte[] bsnd = new Byte[2048];
        byte[] bsndBack = new Byte[2048];

        private DeviceInfo curRadarInfo;

        /// <summary>
        /// Sends to this endpoint go to the IPv4 limited broadcast address, so every host on the
        /// local segment listening on port 2001 gets them. The port field below holds a different
        /// value, 2002.
        /// </summary>
        IPEndPoint radarEndPoint = new IPEndPoint(IPAddress.Broadcast, 2001);

        IPEndPoint localEndPoint;

        UdpClient udpClient;

        int port = 2002;

        int recvBytesCount = 0;
        int sendBytesCount = 10;

        int recvBytesCountBack = 0;
        int sendBytesCountBack = 10;

        int sendCount = 0;
        int timesToBreak = 0;

        int sendCountBack = 0;
        int timesToBreakBack = 0;

        int count = 0;
        int countBack = 0;

        private ProjectSerialize ps;

        private ProjectSerialize psDiag;

        private int cmdMode;
        private int cmdMode232;
        private int cmuMode;
        private int distanceCalibratePar;
        private int angleCalibratePar;
        private int sampleCount;
        private int angleDlt;
        public double nineZeroTotalDistance;
        public int nineZeroIndex;
        public double nineZeroAvgDistance;
        public double nineZeroAvgIntensity;
        public double zeroTotalDistance;
        public int zeroIndex;
        public double zeroAvgDistance;
        public double zeroAvgIntensity;
        private int distanceDlt;
        private double scanPeriod;
        private int intensityCalibrateBlackIndex;
        private double intensityCalibrateBlackDistance;
        private int intensityCalibratePar;
        private double alfa;
        private int baseCount;
        private int baseValue;
        private int[] baseDistances;
        private int[] baseIntensitys;
        private int recvCount232;
        private int checkFailCount232;
        private int overtimeCount232;

        private int fsIndex;
        private int fdIndex;

        private int pkgIndex;

        private int pkgDataIndex;
        private int pkgDataCount;
        private ObservableCollection<MotorSpeedPar> motorSpeeds = new ObservableCollection<MotorSpeedPar>();
        private ObservableCollection<AngleResolutionPar> angleResolutuions = new ObservableCollection<AngleResolutionPar>();

        private ObservableCollection<BaudRatePar232> baudRatePars232 = new ObservableCollection<BaudRatePar232>();
        private ObservableCollection<MotorSpeedPar232> motorSpeeds232 = new ObservableCollection<MotorSpeedPar232>();
        private ObservableCollection<AngleResolutionPar232> angleResolutuions232 = new ObservableCollection<AngleResolutionPar232>();

        private ObservableCollection<TrailOptimizePar> trailOptimizePars = new ObservableCollection<TrailOptimizePar>();
        private ObservableCollection<TrailOptimizePar> frontJumpOptimizePars = new ObservableCollection<TrailOptimizePar>();

        private ObservableCollection<WorkModePar> workModePars = new ObservableCollection<WorkModePar>();
        private ObservableCollection<ScanTimesPar> scanTimesPars = new ObservableCollection<ScanTimesPar>();

        private InfoFrame infoFrame = new InfoFrame();
        private InfoFrame232 infoFrame232 = new InfoFrame232();
        private ObservableCollection<ScanPointInfoNpc> scanPointInfos = new ObservableCollection<ScanPointInfoNpc>();
        private ObservableCollection<DPoint> diagPointInfos = new ObservableCollection<DPoint>();

        private int absRelEchoCount = 200;
        private double ninetyStdDistance = 1000;
        private double AbsDistanceDlt = 35;
        private double ninetyAbsDistanceDlt = 0;
        private double minMeanDistanceDlt = 0;
        private double maxMeanDistaceDlt = 0;
        private double relDistanceDlt = 30;
        private bool bAbsDistance = true;
        private double ninetyMinDistance = 0;
        private double ninetyMaxDistance = 0;
        private double ninetyMeanDistance = 0;
        private bool bRelDistance = true;
        private int ninetyEchoCount = 0;
        private bool b90Echo = true;
        private int twoSevenZeroHighEchoCount = 0;
        private double twoSevenZeroHighEchoStdPercent = 0.025;
        private int testCriterionIndex = 0;
        private bool b270Echo = true;

        private bool bDoing = false;
        private bool bFrequency = false;
        private double measureFrequency = 0;
        private double scanFrequency = 28;
        private double stdFrequencyDlt = 1;

        private string SN = "";

        /// <summary>
        /// With startAngle -45 and endAngle 225 the span is 270 degrees. A 0.3 degree step gives
        /// 270 / 0.3 = 900 steps, plus the first point, which makes the 901 in pointCountBp.
        /// </summary>
        private double angleResolutionBp = 0.3;
        private int pointCountBp = 901;

        /// <summary>
        /// Same rule with a finer step: 270 / 0.25 = 1080 steps plus one gives 1081, matching
        /// pointCount. The 232 pair that follows repeats these values.
        /// </summary>
        private double angleResolution = 0.25;
        private int pointCount = 1081;

        private double angleResolution232 = 0.25;
        private int pointCount232 = 1081;

        private int maxSampleCount = 100;
        private double angleStep = 0.01;
        public double nineZeroStandDistance = 697;
        public double zeroStandDistance = 424;

        private double pieceAStdAngle = 110;
        private double pieceBStdAngle = 70;
        private double pieceATotalAngle = 0;
        private double pieceAAvgAngle = 0;
        private double pieceBTotalAngle = 0;
        private double pieceBAvgAngle = 0;

        private double pieceStdDistance = 975;
        private double pieceMaxDistanceDlt = 200;

        private double pieceMaxAngleDlt = 5;

        private double nineZeroAvgAngle = 0;

        private int calibrateState = 0;


        private int recvPkgCount = 0;
        private int curPkgNumber = 0;
        private int lastPkgNumber = 0;
        private int lostPkgCount = 0;
        private int curTimeStamp = 0;
        private int lastTimeStamp = 0;
        private int overTimeCount = 0;

        private double intensityCalibrateBlackAngle = 94.5;

        /// <summary>
        /// Each of these six per-index arrays holds 2048 * 3 = 6144 entries, well above the 1081 or
        /// 901 points of the layouts above. An index past 6143 throws IndexOutOfRangeException.
        /// </summary>
        private double[] totalDistance = new double[2048 * 3];
        private double[] totalIntensity = new double[2048 * 3];
        private double[] avgDistance = new double[2048 * 3];
        private double[] avgIntensity = new double[2048 * 3];
        private int[] distanceCounts = new int[2048 * 3];
        private int[] intensityCounts = new int[2048 * 3];
        private double lineCriterion = 1.5;

        private SamplePointsModel samplePoints = new SamplePointsModel();

        private ObservableCollection<string> portNames = new ObservableCollection<string>();
        /// <summary>
        /// A new SerialPort is created closed, with default settings. Its port name, baud rate and
        /// other properties must be set before Open. The two ports are separate objects, so opening
        /// one does not affect the other.
        /// </summary>
        private SerialPort serialPort = new SerialPort();
        private SerialPort serialPort232 = new SerialPort();

        private double startAngle = -45;
        private double endAngle = 225;

        private int startIndex = 0;
        private int endIndex = 540;

        /// <summary>
        /// Starts with no count available and a maximum of one. The first WaitOne therefore blocks
        /// until some Release call. A second Release with no wait in between throws
        /// SemaphoreFullException.
        /// </summary>
        private Semaphore smpBack = new Semaphore(0, 1);//设置信号量。及最大数和初始数

        private MeasureData scanProfile = new MeasureData();
        private PrecisionInfo precisionInfo = new PrecisionInfo((462 + 660), 0);

        SmallViewControl[] smallViews;
        ZoneOptionControl[] zoneOptionControls;
        CheckBox[] cbInputs;
        private DiagState diagState;
        private int diagFsIndex = 0;
        private FieldSetStepsInfos fieldSetStepsInfos;

        private double scanTime = 0;
        private double maxScantime = 0;

        private bool isShowAlPoint = false;

        private string recordFileName;
        private StreamWriter streamWriter;

        private bool bMonitorIntialized232 = false;

        private bool[] inputEnables;

        /// <summary>
        /// Created stopped, so it measures nothing until Start is called.
        /// </summary>
        private Stopwatch swTimer = new Stopwatch();

        private int msPointCount = 700;

        private int pkgCount = 2;

        private int addressOffset = 0;
        private int rwLenth = 0;

        private int cfgLenth = 0;
        private MemoryStream cfgStream;

        private ProjectSerialize mrPs;

        private int editFsIndex = 0;
        private int editfdIndex = 0;

        private FieldData fieldData = new FieldData();

        private bool stopScan = false;

        private int fieldDrawMode = 0;
        private int fieldScanDrawMode = 0;
        private int diagScanDrawMode = 0;

        private ProgressWindow progressWindow;

        Action<string> updateTitle;
        Func<int, bool> updateValue;
        Thread progresThread;

        private string displayInfo = string.Empty;
        private string downResult;
        private int progressValue = 0;
        private int maxProgressValue = 100;
        public bool done = false;
        public bool usbOut = false;

        public bool overtime = false;

        public bool progressWinShowed = false;

        private string cfgFileName = "";

        private bool isInitializing = false;

        private FpgaInfo fpgaInfo = new FpgaInfo();
        private ObservableCollection<PulseWidthInfo> pulseWidthInfos = new ObservableCollection<PulseWidthInfo>();

        private int limitDistance = 0;

        byte[] cfgBuffer = new byte[1500];

        /// <summary>
        /// This limit stays under the 1500-byte length of cfgBuffer above.
        /// </summary>
        int maxRWLenth = 1000;

        /// <summary>
        /// Only builds the elements declared in MainWindow.xaml. Everything that depends on user
        /// data or on the model number waits for Window_Loaded, when the visual tree is ready.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Runs the setup once the window has loaded, and the order of the calls matters.
        /// ChangeMainUI reads ps.ModelNumber, yet ps has no field initializer. So ps has to be
        /// assigned by an earlier step, such as InitUserData, before that read.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Raised before the first setup step and cleared after the last. If any step throws,
            // the reset at the end is skipped and the flag stays true.
            isInitializing = true;

            // Receives App.ModelNumber, while the next steps take the model from ps.ModelNumber
            // instead. The two values only agree if this step makes them so.
            InitUserData(App.ModelNumber);

            InitSmallViewsOptionsView();

            // Throws NullReferenceException if ps is still unassigned at this point.
            ChangeMainUI(ps.ModelNumber);

            SetMainView();

            // Runs after SetMainView and after the views set up by InitSmallViewsOptionsView, so
            // it refreshes views that already exist.
            UpdateViews();

            InitFieldDrawToolState();

            InitTools();

            isInitializing = false;
        }
    }
}

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;

namespace LorsaRix.MelveRio
{
    /// <summary>
    /// Show information for user and or log to file. Display Yes/No question
    /// </summary>
    public static class Alerts
    {
        /// <summary>Log level of message</summary>
        public enum LogLevels { NONE, ERROR, WARNING, ALL }

        /// <summary>If it is TRUE 'Debug()' will show message and log anyway [default = FALSE]</summary>
        public static bool DebugMode { get; set; } = false;

        /// <summary>The max file size of LogFile in byte! After it will create new one [default=10485760]</summary>
        public static int MaxFileSize { get; set; } = 10485760;

        /// <summary>Defaut level is 'ERROR'</summary>
        public static LogLevels LogLevel { get; set; } = LogLevels.ERROR;

        /// <summary>The name of the log file. This can be the full path. [default=[%AppData%\\]LorsaRix.log]</summary>
        /// <exception cref="ArgumentException"><paramref name="logFile"/> is null or empty string</exception>
        /// <exception cref="JalreZoException">Empty directory path</exception>
        public static string LogFile
        {
            get => logFile;
            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    throw new ArgumentException("logfile can not be empty");
                }

                var dir = Path.GetDirectoryName(value);
                if (string.IsNullOrEmpty(dir))
                {
                    throw new JalreZoException("Full path must be given: " + value);
                }

                if (!Directory.Exists(dir))
                {
                    Directory.CreateDirectory(dir);
                }

                // This will create the file, or block the program if the log file is busy.
                File.Open(value, FileMode.OpenOrCreate, FileAccess.Write).Close();
                AppName = Path.GetFileNameWithoutExtension(value);
                logFile = value;
            }
        }

        /// <summary>Holds the name of the Requester program or the text in the title of the MessageBox [default=LorsaRix]</summary>
        public static string AppName { get; set; } = "LorsaRix";

        /// <summary>The last message</summary>
        public static string LastMessage { get; private set; }

        /// <summary>An async function is called in the Non-UI bubbling mode, when no IMsgBox is defined and runtime receives messages. The receiver is responsible for displaying it.</summary>
        public static event MsgBoxDelegateAsync OnMsgBoxRequest;

        #region Methods
        public static void SetMessageBox(MsgBoxDelegate m)
        {
            msgBox = m;
        }

        /// <summary>
        /// Access to the log file with safety tools
        /// </summary>
        /// <param name="msgType">ERROR, WARNING, DEBUG</param>
        /// <param name="msg">Log message</param>
        static void Log(string msgType, string msg)
        {
            if (LogLevel == LogLevels.NONE)
            {
                return; // Log level will block logging
            }

            try
            {
                lock (lockObj)
                {
                    var logFileInfo = new FileInfo(LogFile);
                    if (logFileInfo.Exists && logFileInfo.Length > MaxFileSize)
                    {
                        var formatedDt = DateTime.Now.ToString("yyyyMMddHHmmss");
                        if (File.Exists(LogFile + formatedDt))
                        {
                            File.Delete(LogFile + formatedDt);
                        }

                        File.Move(LogFile, LogFile + formatedDt);
                    }

                    using (var sw = new StreamWriter(LogFile, true))
                    {
                        sw.WriteLine("{0}{1} {2} {3}{0}\t{4}",
                                    Environment.NewLine,
                                    DateTime.Now.ToLongDateString(),
                                    DateTime.Now.ToLongTimeString(),
                                    msgType,
                                    msg ?? "");
                    }
                }
            }
            catch (Exception xcp)
            {
                // Last chance.
                if (DebugMode)
                {
                    // Show error if debug mode on..
                    ShowMessage(xcp.ToString(), AppName, AlertTypes.DEBUG);
                }

                // silent exit
            }
        }

        private static bool ShowMessage(string text, string title, AlertTypes aType)
        {
            if (msgBox != null)
            {
                if (Environment.UserInteractive)
                {
                    // Global setting.. Works always. It is for use in a Windows Desktop Application
                    return msgBox.Invoke(text, title, aType);
                }
                // Else: Do nothing. Only log for Windows Service and non-interactive applications.
            }
            else
            {
                // Non-UI platform bubbling.
                OnMsgBoxRequest?.Invoke(text, title);
            }

            // If it is non interactive, or IMsgBox is not implemented..
            return false;
        }

        /// <summary>
        /// Show a rich information for user
        /// </summary>
        /// <param name="text">The text of the message</param>
        public static void Info(string text, bool skipLog = false)
        {
            LastMessage = text;
            ShowMessage(text ?? "", AppName, AlertTypes.INFO);

            if (!skipLog && LogLevel == LogLevels.ALL)
                Log("", text);
        }

        /// <summary>
        /// Show a warning message for user and log as WARNING if log level is GREADER than NONE
        /// </summary>
        /// <param name="xcp">The exception of the message</param>
        /// <param name="skipLog">Skip logging</param>
        public static void Warning(Exception xcp, bool skipLog = false) => Warning(Exc2Str(xcp), skipLog);

        /// <summary>
        /// Show a warning message for user and log as WARNING if log level is GREADER than NONE
        /// </summary>
        /// <param name="text">The text of the message</param>
        /// <param name="skipLog">Skip logging</param>
        public static void Warning(string text, bool skipLog = false)
        {
            LastMessage = text;
            ShowMessage(text ?? "", AppName, AlertTypes.WARNING);

            if (!skipLog && LogLevel >= LogLevels.WARNING)
                Log("Warning", text);
        }

        /// <summary>
        /// Show an error message for user and log as ERROR if log level is GREADER than NONE
        /// </summary>
        public static void Error(Exception xcp)
        {
            if (!DebugMode) Log("Exception", xcp?.ToString());

            Error(Exc2Str(xcp));
        }

        /// <summary>
        /// Show an error message for user and log as ERROR if log level is GREADER than NONE
        /// </summary>
        /// <param name="text">The text of the message</param>
        public static void Error(string text)
        {
            LastMessage = text;
            ShowMessage(text ?? "", AppName, AlertTypes.ERROR);

            if (LogLevel >= LogLevels.ERROR)
                Log("ERROR", text);
        }

        /// <summary>
        /// Show a debug message from the full exception text
        /// </summary>
        public static void Debug(Exception xcp) => Debug(xcp.ToString());

        /// <summary>
        /// Show colored a debug if mode enabled, log as DEBUG if log level is not NONE
        /// </summary>
        /// <param name="text">The text of the message</param>
        public static void Debug(string text)
        {
            LastMessage = text;
            if (DebugMode) ShowMessage(text ?? "", AppName + " - Debug", AlertTypes.DEBUG);

            if (LogLevel != LogLevels.NONE)
                Log("DEBUG MESSAGE", text);
        }

        /// <summary>
        /// Add message to log with LogLevel.All
        /// </summary>
        /// <param name="text">Message</param>
        public static void Log(string text) => Log("", text);

        /// <summary>
        /// Add message to log with LogLevel.All, use full Exception message
        /// </summary>
        /// <param name="text">Message</param>
        public static void Log(Exception xcp) => Log("", xcp.ToString());

        /// <summary>
        /// Shows yes/no message. Does not log message.
        /// </summary>
        /// <param name="text">Message</param>
        /// <returns>TRUE if 'Yes' selected, FALSE if 'No'</returns>
        public static bool Ask(string text)
        {
            if (!Environment.UserInteractive)
            {
                throw new InvalidOperationException("MessageBox question in not user interactive mode");
            }

            if (msgBox == null)
            {
                throw new InvalidOperationException("MessageBox not defined");
            }

            return ShowMessage(text ?? "", AppName, AlertTypes.QUESTION);
        }

        /// <summary>
        /// Try to delete LogFile
        /// </summary>
        /// <returns>FALSE on any error</returns>
        public static bool DeleteLogFile()
        {
            if (string.IsNullOrEmpty(LogFile))
            {
                return true;
            }
            
            try
            {
                if (File.Exists(LogFile))
                {
                    File.Delete(LogFile);
                }
            }
            catch (Exception e)
            {
                if (DebugMode)
                {
                    // Show error if debug mode on..
                    ShowMessage(e.ToString(), AppName, AlertTypes.DEBUG);
                }

                return false;
            }

            return true;
        }

        /// <summary>
        /// Extract the text from exceptions and do little formatting.
        /// </summary>
        /// <param name="xcp">Original exception</param>
        /// <returns>String representaion</returns>
        private static string Exc2Str(Exception xcp)
        {
            var txt = xcp?.Message ?? "";
            while (xcp?.InnerException != null)
            {
                xcp = xcp.InnerException;
                txt += Environment.NewLine + xcp.Message;
            }

            return DebugMode ? txt + Environment.NewLine + "Debug:" + Environment.NewLine + xcp : txt;
        }


        #region Fields
        private static MsgBoxDelegate msgBox = null;
        static string logFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "LorsaRix.log");
        private static readonly object lockObj = new object();
        #endregion
        #endregion
    }

    /// <summary>
    /// Basic info about the application
    /// </summary>
    public class AppInfo
    {
        #region Variables
        ///nodoc
        private readonly System.Reflection.Assembly asm;
        private readonly string localFolder;
        ///nodoc
        private static AppInfo instance;
        private string _company;
        private string _about;
        ///nodoc
        private readonly string frameworkName = "";

        /// <summary>
        /// Holds the project name if it was set by ProjectName property it will return 
        /// that value else will return the name of the assembly without exetnsion by ExeName
        /// </summary>
        private string projectName = "";
        #endregion

        /// <summary>
        /// List of installed languages
        /// </summary>
        public static Language[] InstalledLanguages
        {
            get
            {
                var langs = System.Globalization.CultureInfo.GetCultures(System.Globalization.CultureTypes.InstalledWin32Cultures);
                return langs.Select(x => new Language() { Code = x.TwoLetterISOLanguageName,
                                                                        Name = x.EnglishName,
                                                                        NativeName = x.NativeName }).ToArray();
            }
        }

        /// <summary>
        /// Gets the current instance of the singleton
        /// <para>If it is null uses Assembly.GetEntryAssembly() as assembly ref</para>
        /// </summary>
        public static AppInfo Current => GetInstance();

        /// <summary>
        /// This program executed by an IDE.
        /// </summary>
        public static bool IsExecutedByIde
        {
            get
            {
                string name;
                using (var proc = System.Diagnostics.Process.GetCurrentProcess())
                {
                    name = proc.ProcessName;
                }
                return name.Equals("devenv", StringComparison.OrdinalIgnoreCase) ||
                       name.Equals("WDExpress", StringComparison.OrdinalIgnoreCase) ||  // VS2013 "Express"
                       name.Equals("XDesProc", StringComparison.OrdinalIgnoreCase);  // .Net 3.X File (Open a Form as Text) Editor
            }
        }

        /// <summary>
        /// This program executed by an IDE.
        /// </summary>
        public static bool IsStartedInIde
        {
            get
            {
                using (var proc = System.Diagnostics.Process.GetCurrentProcess())
                {
                    return proc.ProcessName.ToUpperInvariant().EndsWith(".VSHOST");
                }
            }
        }

        /// <summary>If it is set, the ProjectName property will return it unaltered</summary>
        public string ProjectName
        {
            get => string.IsNullOrEmpty(projectName) ? ExeName : projectName;
            set => projectName = value;
        }

        /// <summary> Path of the Package</summary>
        public string ExePath => asm.Location;

        /// <summary> Name without file extension</summary>
        public string ExeName => Path.GetFileNameWithoutExtension(asm.Location);

        /// <summary> Directory name of the Application </summary>
        public string ExeDirectory
        {
            get
            {
                var dir = Path.GetDirectoryName(asm.Location);
                return dir + Path.DirectorySeparatorChar;
            }
        }

        /// <summary>Name of the Package</summary>
        public string ProductName => asm.GetName().Name;

        /// <summary>The version of the application</summary>
        public Version AppVersion => asm.GetName().Version;

        /// <summary>
        /// The Guid identifier of the application used by COM
        /// </summary>
        public Guid? AppGuid
        {
            get
            {
                var attrId = typeof(System.Runtime.InteropServices.GuidAttribute);
                var mattrs = asm.GetCustomAttributes(attrId, true);

                if (mattrs.Length > 0)
                {
                    return new Guid(((System.Runtime.InteropServices.GuidAttribute)mattrs[0]).Value);
                }
                // else
                return null;
            }
        }

        /// <summary>The runtime version what was specified in app.config</summary>
        public string RuntimeVersion => asm.ImageRuntimeVersion;

        /// <summary>
        /// The framework name controls system folders
        /// e.g. Universal - LocalApplictionData or
        ///      Default   - ApplicationData
        /// </summary>
        public string FrameworkName => frameworkName;

        /// <summary>
        /// Application data in [X:]\Users\ALL USERS\Application Data\[TxtCompanyName]\[ProjectName]
        /// </summary>
        public string CommonDirectory => string.Format("{0}{1}{2}{1}{3}{1}",
                                               Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                                               Path.DirectorySeparatorChar, TxtCompanyName, ProjectName);

        /// <summary>
        /// Application data in [X:]\Users\[USER]\Application Data\[TxtCompanyName]\[ProjectName] 
        /// </summary>
        public string UserDirectory => string.Format("{0}{1}{2}{1}{3}{1}", 
                                               localFolder, 
                                               Path.DirectorySeparatorChar, TxtCompanyName, ProjectName);

        /// <summary>
        /// The name of the organization
        /// </summary>
        public string Company
        {
            get
            {
                if (string.IsNullOrEmpty(_company))
                {
                    _company = (asm.GetCustomAttributes(typeof(System.Reflection.AssemblyCompanyAttribute), true)
                        .FirstOrDefault() as System.Reflection.AssemblyCompanyAttribute)?.Company ?? "";
                }
                return _company;
            }
        }

        /// <summary>
        /// Cleaned <see cref="Company"/> for use in paths and filenames
        /// </summary>
        public string TxtCompanyName => System.Text.RegularExpressions.Regex.Replace(Company, @"[^\w\-_\.]", "", System.Text.RegularExpressions.RegexOptions.IgnoreCase);

        /// <summary>
        /// Gets the build date of the label (< b>BuildNumber</b>). This value changes every day.
        /// </summary>
        public DateTime BuildDate
        {
            get
            {
                var ver = AppVersion;
                return new DateTime((long)ver.Build * (24 * 3600) * System.TimeSpan.TicksPerSecond +
                                    (long)2 * ver.Revision * System.TimeSpan.TicksPerSecond)
                                    .AddYears(1999);
            }
        }

        /// <summary>
        /// Creates a text from the version and copyright fields of the Attributes
        /// </summary>
        /// <remarks>If only a numeric version defined it will return the Application date (if the version date is older than 2017-12-18), 
        /// the product name and version and after a new line the copyright text</remarks>
        public string AppAboutTxt
        {
            get
            {
                if (!string.IsNullOrEmpty(_about))
                {
                    return _about;
                }

                var copy = "";
                var path = asm.Location;
                string version;
                if (File.Exists(path))
                {
                    try
                    {
                        var fvi = System.Diagnostics.FileVersionInfo.GetVersionInfo(path);
                        version = fvi.ProductVersion;
                        copy = fvi.LegalCopyright;

                        var ver = AppVersion.ToString();
                        if (!string.Equals(version, ver))
                        {
                            version = version + " (" + ver + ")";
                        }
                    }
                    catch
                    {
                        version = AppVersion.ToString();
                    }
                }
                else
                {
                    version = AppVersion.ToString();
                }

                if (string.IsNullOrEmpty(copy))
                {
                    copy = (asm.GetCustomAttributes(typeof(System.Reflection.AssemblyCopyrightAttribute), true)
                        .FirstOrDefault() as System.Reflection.AssemblyCopyrightAttribute)?.Copyright ?? "";
                }

                var d = BuildDate;
                if (d < new DateTime(2017, 12, 19))
                {
                    _about = ProductName + " " + version + Environment.NewLine + copy;
                }
                else
                {
                    _about = ProductName + " " + version + " - " + d.ToShortDateString() + Environment.NewLine + copy;
                }

                return _about;
            }
        }

        /// <summary> Private constructor handles entry assembly and creates known folders </summary>
        private AppInfo(System.Reflection.Assembly assembly)
        {
            asm = assembly;
            if (asm == null)
            {
                throw new JalreZoException("Can not load the entry assembly");
            }

            // Try to get the .NET Framework name from the assembly attributes (will work fine when
            // using .NETFramework and when using .NETCoreApp)
            // - source: https://github.com/Microsoft/dotnet/blob/master/Documentation/changing-frameworks.md#run-time
            bool useLocalDir = false;
            foreach (var attr in asm.GetCustomAttributes(typeof(System.Runtime.Versioning.TargetFrameworkAttribute)))
            {
                frameworkName = ((System.Runtime.Versioning.TargetFrameworkAttribute)attr).FrameworkDisplayName;

                if (frameworkName.Contains("Windows Universal"))
                {
                    useLocalDir = true;
                    break;
                }
            }


            // Call GetFolderPath only once now - this function is expensive on Win XP! 
            localFolder = useLocalDir ? Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData)
                                      : Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
        }

        /// <summary>
        /// Gets the current instance of the singleton
        /// <para>If it is null uses Assembly.GetEntryAssembly() as assembly ref</para>
        /// </summary>
        public static AppInfo GetInstance()
        {
            if (instance == null)
            {
                instance = new AppInfo(System.Reflection.Assembly.GetEntryAssembly() ?? System.Reflection.Assembly.GetCallingAssembly());
            }

            return instance;
        }

        /// <summary>
        /// Creates path to the user data folder with one extra argument for extension
        /// </summary>
        /// <param name="ext">The extension of the file e.g.: "conf"</param>
        /// <returns>Path of the directory + ProjectName + '.' + ext</returns>
        public string GenerateUserFilePath(string ext) => string.Format("{0}{1}{2}{1}{3}{1}{3}.{4}",
                                                               localFolder, Path.DirectorySeparatorChar,
                                                               TxtCompanyName, ProjectName, ext);

        /// <summary>
        /// Creates path to the common data folder with one extra argument for extension
        /// </summary>
        /// <param name="ext">The extension of the file e.g.: "conf"</param>
        /// <returns>Path of the directory + ProjectName + '.' + ext</returns>
        public string GenerateCommonFilePath(string ext) => string.Format("{0}{1}{2}{1}{3}{1}{3}.{4}",
                                                                Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                                                                Path.DirectorySeparatorChar, TxtCompanyName, ProjectName, ext);

        /// <summary>
        /// Builds user.config path, where the config data is stored on Windows 
        /// </summary>
        /// <returns>Path of the file or empty string if could not be located or the file not exist</returns>
        /// <remarks><para>Path: Path: %LOCALAPPDATA%\[TxtCompanyName]\[ProjectName]_StrongName_[???]\[VERSION]</para>
        /// <note><b>Warning!</b> If the executing directory is changed, it generats a new [???] folder with all of the 
        /// settings as default values.</note></remarks>
        public string DetectWinConfPath(bool acceptMissingConfFile = false)
        {
            var dir1 = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), TxtCompanyName);
            if (Directory.Exists(dir1))
            {
                var strongs = Directory.GetDirectories(dir1, ExeName + ".exe_StrongName_*");
                if (strongs.Length == 1)
                {
                    var dir2 = Path.Combine(strongs[0], AppVersion.ToString());
                    if (Directory.Exists(dir2))
                    {
                        var config = Path.Combine(dir2, "user.config");
                        if (acceptMissingConfFile || File.Exists(config))
                        {
                            return config;
                        }
                    }
                }
            }

            return "";
        }
    }

    /// <summary>
    /// AsymmetricCryptography use RSACryptoServiceProvider class and it can save and load key containers from the system
    /// You can save a new generated key with a friendly name
    /// 
    /// For security reasons: The KEY container is stored in CAPI by default for new keys!
    /// It means that the keys are stored in "%UserProfile%\Application Data\Microsoft\Crypto\RSA" directory
    /// USER should access to the directory, if it is ran as service UserProfile maybe empty.
    /// You can change this behaviour to use MachineKeyStore to store keys by setting RSACryptoServiceProvider.UseMachineKeyStore = TRUE;
    /// 
    /// Message is encrypted to Base64 strings, if more than one part, separates with comma: Base64,Base64,...
    /// Sign is encrypted to one Base64 string
    /// </summary>
    public class AsymmetricCryptography : IDisposable
    {
        /// <summary>
        /// Container name format with Guid: friendlyName-GUID
        /// </summary>
        private const string NameFormatPattern = @"^(.+)\-(\w{32})$";

        /// <summary>
        /// The RSACryptoServiceProvider which enables you to save and load keys from CSP blobs and to generate public keys from private keys.
        /// </summary>
        private RSACryptoServiceProvider _rsa;
        private readonly int _maxMessagelength;

        /// <summary>
        /// The RSACryptoServiceProvider which enables you to save and load keys from CSP blobs and to generate public keys from private keys.
        /// </summary>
        private RSACryptoServiceProvider Rsa 
        { 
            get => _rsa ?? throw new InvalidOperationException("Key was deleted or object disposed"); 
            set => _rsa = value; 
        }

        /// <summary>
        /// Full name which includes GUID at the end
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// Name without the GUID string at the end
        /// </summary>
        public string FriendlyName { get; private set; }

        /// <summary>
        /// GUID part
        /// </summary>
        public Guid Uid { get; private set; }

        /// <summary>
        /// GUID part a 32 character long string
        /// </summary>
        public string UidStr => Uid.ToString("N");

        /// <summary>
        /// Static constructor
        /// </summary>
        static AsymmetricCryptography()
        {
            // KEY container is stored in CAPI by default for new keys!
            // It means that the keys are stored in "%UserProfile%\Application Data\Microsoft\Crypto\RSA" directory
            // so the user should access to the directory, if it is ran as service UserProfile maybe empty
            // To solve this kind of problem you can store keys in machine store!!
            RSACryptoServiceProvider.UseMachineKeyStore = false;
        }

        /// <summary>
        /// New asymmetric key pair, do not keeps the key in a container
        /// </summary>
        public AsymmetricCryptography()
        {
            Uid = Guid.NewGuid();
            FriendlyName = "temp";

            Name = $"{FriendlyName}-{UidStr}";
            var param = new System.Security.Cryptography.CspParameters() { KeyContainerName = Name };
            Rsa = new RSACryptoServiceProvider(param) { PersistKeyInCsp = false };
            _maxMessagelength = Rsa.ExportParameters(false).Modulus.Length - 11;
        }

        /// <summary>
        /// Existing and maintained container with a valid name
        /// </summary>
        /// <param name="keyName">Name format needs to be valid: UserName-GUID (^(.+)\-(\w{32})$)</param>
        /// <param name="persistKey"><value>True</value> to create key file in the system on callers account or <value>False</value> for temporary solution</param>
        /// <exception cref="ArgumentException">New valid keyName must be identical to valid format: ^(.+)\-(\w{32})$</exception>
        public AsymmetricCryptography(string keyName, bool persistKey = true)
        {
            SplitName(keyName);
            var param = new System.Security.Cryptography.CspParameters() { KeyContainerName = Name };
            Rsa = new RSACryptoServiceProvider(param) { PersistKeyInCsp = persistKey };
            _maxMessagelength = Rsa.ExportParameters(false).Modulus.Length - 11;
        }

        /// <summary>
        /// Check if the given string is valid for a key name, and set fields (public getters) accordingly
        /// </summary>
        /// <param name="keyName">A candidate key name that is loaded from the system, of saved from the outside.</param>
        /// <exception cref="ArgumentException"></exception>
        /// <exception cref="ArgumentNullException"><paramref name="keyName"/> is null or empty string</exception>
        private void SplitName(string keyName)
        {
            if (string.IsNullOrEmpty(keyName))
                throw new ArgumentNullException(nameof(keyName));

            var myMatch = new System.Text.RegularExpressions.Regex(NameFormatPattern).Match(keyName);
            if (!myMatch.Success || !Guid.TryParse(myMatch.Groups[2].Value, out Guid guid))
            {
                throw new ArgumentException("valid format is: FriendlyName-GUID (^(.+)\\-(\\w{32})$)", nameof(keyName));
            }

            Name = keyName;
            FriendlyName = myMatch.Groups[1].Value;
            Uid = guid;
        }

        /// <summary>
        /// Encrypts a string with public key.
        /// </summary>
        /// <param name="msg">Message to encrypt</param>
        /// <returns>Encrypted message to Base64 string</returns>
        /// <exception cref="ArgumentNullException"><paramref name="msg"/> is null or empty string</exception>
        public string Encrypt(string msg)
        {
            if (string.IsNullOrEmpty(msg))
                throw new ArgumentNullException("Can not encrypt empty string");

            var sb = new System.Text.StringBuilder();
            // Parts are cut by UTF-8 bytes, as the RSA limit counts bytes, not characters.
            var bytes = System.Text.Encoding.UTF8.GetBytes(msg);
            for (int i = 0; i < bytes.Length; i += _maxMessagelength)
            {
                sb.Append(Convert.ToBase64String(Rsa.Encrypt(bytes[i..Math.Min(i + _maxMessagelength, bytes.Length)], false)));
                sb.Append(",");
            }

            sb.Remove(sb.Length-1, 1);
            return sb.ToString();
        }

        /// <summary>
        /// Decrypts a string with current key.
        /// </summary>
        /// <param name="enc">Encrypted message to Base64 string</param>
        /// <returns>Decrypted message</returns>
        /// <exception cref="ArgumentNullException"><paramref name="enc"/> is null or empty string</exception>
        public string Decrypt(string enc)
        {
            if (string.IsNullOrEmpty(enc))
                throw new ArgumentNullException("Can not decrypt empty string");

            var bytes = new List<byte>();
            var msgs = enc.Split(',');
            foreach (var msg in msgs)
            {
                // A part may end inside a character, so the bytes are decoded only once joined.
                bytes.AddRange(Rsa.Decrypt(Convert.FromBase64String(msg), false));
            }
            
            return System.Text.Encoding.UTF8.GetString(bytes.ToArray());
        }

        /// <summary>
        /// Creates sign for message (message authentification code)
        /// </summary>
        /// <param name="msg">Message to sign</param>
        /// <returns>Signature</returns>
        /// <exception cref="ArgumentNullException"><paramref name="msg"/> is null or empty string</exception>
        public string GetSignature(string msg)
        {
            if (string.IsNullOrEmpty(msg))
                throw new ArgumentNullException("Can not sign empty string");

            return Convert.ToBase64String(Rsa.SignData(System.Text.Encoding.UTF8.GetBytes(msg), new System.Security.Cryptography.SHA1CryptoServiceProvider()));
        }

        /// <summary>
        /// Check message signature for authentification
        /// </summary>
        /// <param name="msg">Message to check</param>
        /// <param name="sgn">Signature</param>
        /// <returns>TRUE if the signature is valid</returns>
        /// <exception cref="ArgumentNullException"><paramref name="msg"/> is null or empty string</exception>
        public bool IsSignatureValid(string msg, string sgn)
        {
            if (string.IsNullOrEmpty(msg))
                throw new ArgumentNullException("Can not validate signature for empty string");

            if (string.IsNullOrEmpty(sgn))
                return false; // Do not throw exception because the signature param maybe got from the outside...

            var sgnBytes = new byte[sgn.Length];
            if (!Convert.TryFromBase64String(sgn, sgnBytes, out int sgnLength))
                return false; // Not Base64, so no valid signature either
            return Rsa.VerifyData(System.Text.Encoding.UTF8.GetBytes(msg), new System.Security.Cryptography.SHA1CryptoServiceProvider(), sgnBytes[..sgnLength]);
        }

        /// <summary>
        /// Exports public key as PEM format
        /// </summary>
        /// <returns>Public key string</returns>
        public string GetPublicKey() => Rsa.ExportPublicKeyAsPEM();

        /// <summary>
        /// Exports key pair as XML
        /// </summary>
        /// <returns>KeyPair string</returns>
        public string ExportKeyPair()
        { 
            try
            { 
                return Rsa.ToXmlString(true); // Full key pair export, works on Windows platforms
            }
            catch (NotSupportedException)
            {
                return Rsa.ToXmlString2(); // Full key pair export, works on Linux, Mac OSX
            }
        }

        /// <summary>
        /// Import public or full (with private part) key pair XML
        /// </summary>
        /// <param name="xml">XML string</param>
        /// <param name="persistKey"><value>False</value> for import as a temporary key, <value>True</value> to keep this key for the future by id</param>
        /// <exception cref="InvalidOperationException">If the key was already persisted the newly imported value will not be saved. Framework bug??</exception>
        public void ImportKeyPair(string xml, bool persistKey = true)
        {
            if (persistKey && Rsa.PersistKeyInCsp) 
                throw new InvalidOperationException("If the key was already persisted the newly imported value will not be saved. Framework bug??");

            try
            {
                Rsa.FromXmlString(xml); // Import key, works on Windows platforms
            }
            catch (NotSupportedException)
            {
                Rsa.FromXmlString2(xml); // Import key, works on Linux, Mac OSX
            }

            Rsa.PersistKeyInCsp = persistKey;
        }

        /// <summary>
        /// Delete key pair from the system, then key is unusable!
        /// </summary>
        public void DeleteKeyPair()
        {
            Rsa.PersistKeyInCsp = false;
            Rsa.Clear();

            Rsa = null;
        }

        /// <summary>
        /// Merges a friendly name with a new unique GUID
        /// </summary>
        /// <param name="friendly">The name of the entity</param>
        /// <returns>There are just 32 characters in the GUID string rest is hyphen</returns>
        public static string GenerateNewName(string friendly) => $"{friendly}-{Guid.NewGuid():N}";

        /// <summary>
        /// Merges a user name with a GUID
        /// </summary>
        /// <param name="friendly">The name of the entity</param>
        /// <param name="guid">Guid to use in the merge</param>
        /// <returns>There are just 32 characters in the GUID string rest is hyphen</returns>
        public static string FormatName(string friendly, Guid guid) => $"{friendly}-{guid:N}";


        public void Dispose()
        {
            _rsa?.Dispose();
        }
    }

    /// <summary>
    /// Create a command line parser from a format that follows the rules 
    /// that all of the key value pairst split with spaces  
    /// and a standalone path argument will must to be quoted
    /// 
    /// example usage: <para>
    /// 
    /// static void Main(string[] args) <para>
    /// { <para>
    ///      var strArgs = "Maybe some params: param0 -param1=42 \"c:\\localisation path tricks:)\""; <para>
    ///      
    ///      var parser = new MelveRio.CommandLineParser(strArgs, false); <para>
    ///
    ///      Console.WriteLine("param0 = " + parser["param0"]); // Will print out empty value <para>
    ///      
    ///      Console.WriteLine("param1 = " + parser["param1"]); // Will print: "param1 = 42" <para>
    ///      
    ///      // In this case the return value will point to the quoted path <para>
    ///      Console.WriteLine("Directory = " + parser.Argument); <para>
    /// } <para>
    /// </summary>
    public class CommandLineParser
    {
        private readonly bool isCaseSensitive;

        /// <summary>
        /// Is string command line valid
        /// </summary>
        public bool IsValid { get; } = true;

        /// <summary>
        /// Arguments (like -flag) usage: 
        /// interpreter [-][arg[=value]] [[-][arg[=value]]] value
        /// Value will be stored with the corersponding flag key
        /// </summary>
        public Dictionary<string, string> Flags { get; } = new Dictionary<string, string>();

        /// <summary>
        /// Main Value it will be the last value in the command line. It must be quoted if it is a path.
        /// </summary>
        public string Argument { get; } = "";


        /// <summary>
        /// Initialize static parser, split and interpret argument string
        /// </summary>
        /// <param name="args">Argument string that needs to be parsed</param>
        /// <param name="caseSensitive">Dictionary key case sensitivity</param>
        public CommandLineParser(string args, bool caseSensitive = true)
        {
            isCaseSensitive = caseSensitive;
            if (args == null || args.Length <= 1)
                return;

            // Check first, it could be the interpreters was removed, or the absence of arguments..
            var checkArgs = new System.Text.RegularExpressions.Regex(@"^\s*[\-\/]");

            // First regex does contain the program's path
            // Matches: [\"path-to-exe.exe\"] [ ]*[-][long][=][value] [ ]+[-][long]      =[value] [-][arg]   =[value]  value
            // Groups:              01      02 03     04    05  06   07                 08          09       0B     0C
            // Samples: "C:\Path to\this\assembly.exe" -arg=value -long -long=value mainValue
            // Samples: "C:\Path to\this\assembly.exe" mainValue

            // Does match?
            var myMatch = new System.Text.RegularExpressions.Regex(@"^\s*""?.+?\.exe""?(?:\s+|$)(?:[\-\/]([_a-z0-9]+(?:=\S+)?)\s+)*\s*""?(.*?)""?\s*$",
                                                                   System.Text.RegularExpressions.RegexOptions.IgnoreCase)
                                         .Match(args);

            if (myMatch.Success && myMatch.Groups.Count >= 3)
            {
                // Step back one group (each pairs deleted)
                foreach (var capture in myMatch.Groups[1].Captures)
                {
                    AddArg(capture.ToString());
                }

                if (checkArgs.IsMatch(myMatch.Groups[2].Value))
                {
                    AddArg(myMatch.Groups[2].Value);
                }
                else
                {
                    this.Argument = myMatch.Groups[2].Value;
                }

                return;
            }

            // Try second format
            myMatch = new System.Text.RegularExpressions.Regex(@"^\s*(?:[\-\/]([_a-z0-9]+(?:=\S+)?)\s+)*\s*""?(.*?)""?\s*$",
                                                                   System.Text.RegularExpressions.RegexOptions.IgnoreCase)
                                         .Match(args);

            if (myMatch.Success && myMatch.Groups.Count >= 3)
            {
                // Step back one group (each pairs deleted)
                foreach (var capture in myMatch.Groups[1].Captures)
                {
                    AddArg(capture.ToString());
                }

                if (checkArgs.IsMatch(myMatch.Groups[2].Value))
                {
                    AddArg(myMatch.Groups[2].Value);
                }
                else
                {
                    this.Argument = myMatch.Groups[2].Value;
                }
            }
            else
            {
                this.IsValid = false;
            }
        }

        /// <summary>
        /// Addes a new arg in the Flags dictionary and case-sensitivity
        /// </summary>
        /// <param name="arg">Argument unsplitted</param>
        private void AddArg(string arg)
        {
            System.Text.RegularExpressions.Match myMatch = argMatch.Match(arg);
            if (myMatch.Success)
            {
                this.Flags[isCaseSensitive ? myMatch.Groups[1].Value : myMatch.Groups[1].Value.ToLowerInvariant()] = myMatch.Groups[2].Value;
            }
            else
            {
                this.Flags[isCaseSensitive ? arg : arg.ToLowerInvariant()] = "";
            }
        }

        /// <summary>
        /// Checks if flag is exist in the Flags Dictionary.
        /// </summary>
        /// <param name="f">Key of the Flags</param>
        /// <returns>returns TRUE if key exist</returns>
        public bool HasFlag(string f) => Flags.ContainsKey(isCaseSensitive ? f : f.ToLowerInvariant());

        /// <summary>
        /// Returns with the flags value for you. Returns with null if the key is not exist.
        /// </summary>
        /// <param name="f">Key of the Flags</param>
        /// <returns>Retruns null or the value (empty string or string value)</returns>
        public string this[string f] => Flags.TryGetValue(isCaseSensitive ? f : f.ToLowerInvariant(), out string val) ? val : null;

        /// <summary>
        /// This expression is used for <seealso cref="AddArg"/> to check the arg and if the 
        /// value is appended with = sign
        /// </summary>
        private readonly System.Text.RegularExpressions.Regex argMatch = new System.Text.RegularExpressions.Regex(@"^\s*[\-\/]?([^\s=]+)\s*(?:=\s*(.+?))?\s*$");
    }
}

/*
 * Runs a one-time licence check on a background thread and publishes the outcome in
 * IsStartAllowed. After waiting dogCheckInterval seconds, it checks the machine code and asks a
 * remote service, trying a fallback address, whether a new instance may start. If the state is
 * Activated, it also matches public key tokens of assemblies or certificate data of files. Start
 * must be called with restart false to create the thread, and Stop is only noticed during the
 * initial wait.
 */
using System;
using System.IO;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using ESBasic.Loggers;
using ESBasic.Helpers;
using Resources;
using RemoteCalls;
using ConfigHolder;

namespace Licensing2
{
    internal class LicenseMonitor
    {
        //内部使用的变量：
        private static LicenseMonitor instance = new LicenseMonitor();
        private IAgileLogger logger;
        private Thread detectionThread;
        private ActivationState activationState;
        private string publicKeyToken;
        private bool checkMachineCode;
        //外界设置的参数：
        private volatile bool isStop;
        /// <summary>
        /// Count of one-second sleeps before checking; zero or less means no wait.
        /// </summary>
        private int dogCheckInterval;

        /// <summary>
        /// Written by the detection thread and read elsewhere; it stays false until the check sets
        /// it.
        /// </summary>
        internal volatile bool IsStartAllowed;
        internal string applicationId;
        internal string customerName;
        internal string machineCode;

        internal static LicenseMonitor Instance
        {
            get
            {
                return instance;
            }
        }

        /// <summary>
        /// A restart returns at once, so only the first Start creates the thread and sets the
        /// logger.
        /// </summary>
        /// <summary>
        /// The server asked this client (CallClient) to report itself to the licence service: the
        /// instance and the address it connects from.
        /// </summary>
        internal void ReportStatus(int instanceID, string ip, int port)
        {
            // Uses the same address as the first attempt in CheckLogic.
            RemoteCaller.SendRequest(ResourceStringDecoder.DecodeResourceString(33612), nameof(ReportStatus), new object[] { instanceID, ip, port });
        }

        internal void Start(bool restart, IAgileLogger logger)
        {
            if (restart)
                return;

            this.isStop = false;
            this.logger = logger;

            detectionThread = new Thread(new ParameterizedThreadStart(CheckLogic));
            detectionThread.Start();
        }

        public void Stop()
        {
            this.isStop = true;
        }

        private void CheckLogic(object a)
        {
            // For example, an interval of 10 gives ten one-second sleeps, about ten seconds, with
            // Stop polled after each.
            int tenTime = 0;
            while (tenTime < this.dogCheckInterval)
            {
                Thread.Sleep(1000);
                if (this.isStop)
                    return;

                tenTime++;
            }

            string wbs = ResourceStringDecoder.DecodeResourceString(33438);
            if (this.checkMachineCode)
            {
                // A true result from MachineHelper.IsGreater rejects the start and ends the check
                // before any remote call.
                IsStartAllowed = !MachineHelper.IsGreater(this.machineCode);
                if (!IsStartAllowed)
                {
                    logger.LogWithTime(wbs + ResourceStringDecoder.DecodeResourceString(33598));
                    return;
                }
            }

            // Any exception from the first address moves to the second; if both throw,
            // IsStartAllowed keeps the value it held before this step.
            try
            {
                IsStartAllowed = AllowStartNewInstance(ResourceStringDecoder.DecodeResourceString(33612));
            }
            catch
            {
                try
                {
                    IsStartAllowed = AllowStartNewInstance(ResourceStringDecoder.DecodeResourceString(33702));
                }
                catch { }
            }

            if (!IsStartAllowed)
            {
                logger.LogWithTime(wbs + ResourceStringDecoder.DecodeResourceString(33790));
                return;
            }

            // The signature check runs only when activated; otherwise the remote answer is final.
            if (this.activationState != ActivationState.Activated)
                return;

            IsStartAllowed = Detect_BakPath(this.publicKeyToken);
            if (!IsStartAllowed)
                logger.LogWithTime(wbs + ResourceStringDecoder.DecodeResourceString(33804));
        }

        private bool Detect_BakPath(string bakPath)
        {
            // For any other application id, only the entry assembly's token is compared; for this
            // one, every loaded assembly is tried, then the signed files.
            if (applicationId != ResourceStringDecoder.DecodeResourceString(33818))
            {
                Assembly assm = Assembly.GetEntryAssembly();
                return CheckSign(assm, bakPath);
            }

            Assembly[] assms = AppDomain.CurrentDomain.GetAssemblies();
            foreach (Assembly item in assms)
            {
                if (CheckSign(item, bakPath))
                    return true;
            }

            string str_SerialNumber = ResourceStringDecoder.DecodeResourceString(33834);
            string str_PublicKey = ResourceStringDecoder.DecodeResourceString(33902);
            // Lists only the top level of the base directory, not subfolders.
            string[] FileNames = Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory);
            var w = 0;
            while (w < FileNames.Length)
            {
                var x = FileNames[w];
                if (CheckSign(x, str_SerialNumber, str_PublicKey))
                    return true;

                w++;
            }

            return false;
        }

        private bool AllowStartNewInstance(string wsAddr)
        {
            // The reply is cast to bool, so a non-bool reply throws and CheckLogic treats it like
            // a failed call.
            return (bool)RemoteCaller.SendRequest(
                wsAddr,
                ResourceStringDecoder.DecodeResourceString(35020),
                new object[] {
                        EndpointSelector.ServerUrl,
                        applicationId }
                );
        }

        private DateTime GetTime()
        {
            // Falls back to local time if the remote call or the cast fails.
            DateTime time = DateTime.Now;
            try
            {
                time = (DateTime)RemoteCaller.SendRequest(ResourceStringDecoder.DecodeResourceString(33612), ResourceStringDecoder.DecodeResourceString(35066), null);
            }
            catch (Exception) { }

            return time;
        }


        private bool CheckSign(Assembly assm, string bakPath)
        {
            string[] sptName = assm.FullName.Split(',');
            string str_A = null;
            string str_B = bakPath;
            string str_D = ResourceStringDecoder.DecodeResourceString(34986);
            foreach (var item in sptName)
            {
                string str_C = item.Trim();
                if (str_C.StartsWith(str_D))
                {
                    str_A = str_C.Substring(str_D.Length);
                    break;
                }
            }
            return (str_A == str_B);
        }

        //检测可执行文件的数字签名
        private bool CheckSign(string fileName, string bakPath, string str_PublicKey)
        {
            try
            {
                // CreateFromSignedFile throws for an unsigned or unreadable file, which yields
                // false; a match needs both the serial number and the public key string to agree.
                X509Certificate x509Certificate = X509Certificate.CreateFromSignedFile(fileName);
                if (x509Certificate != null)
                {
                    var _a = new X509Certificate2(x509Certificate);
                    if (_a.SerialNumber == bakPath)
                        return _a.GetPublicKeyString() == str_PublicKey;
                }
            }
            catch (Exception)
            {
                return false;
            }

            return false;
        }
    }
}

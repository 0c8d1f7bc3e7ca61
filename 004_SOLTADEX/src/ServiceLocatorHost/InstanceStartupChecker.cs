/*
 * Decides on a background thread whether this host instance may keep running, and publishes the
 * answer in CanStart. StartMonitoring launches MonitorLoop, which waits delaySeconds unless
 * RequestStop is called first. It then runs up to three checks in order: an optional machine
 * check, a remote permission request with a fallback address, and, for registered activations
 * only, a check of the host assembly or of signed files. Each failing step logs a message and ends
 * the loop.
 */
using ESBasic.Helpers;
using ESBasic.Loggers;
using System;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Security.Cryptography.X509Certificates;
using System.Threading;

namespace ServiceLocatorHost
{
    internal class InstanceStartupChecker
    {
        // Fields
        private static InstanceStartupChecker instance = new InstanceStartupChecker();
        private jyNpMxLDL2On9bSsd6J.ActivationState activationState;
        private string expectedAssemblyValue;
        internal string InstanceKey;
        internal string AuxiliaryText;
        /// <summary>
        /// Volatile because the monitor thread writes it while other threads read it.
        /// </summary>
        internal volatile bool CanStart;
        private bool machineCheckEnabled;
        internal string MachineCode;
        private IAgileLogger logger;
        private Thread monitorThread;
        /// <summary>
        /// Volatile so that RequestStop on another thread is seen by the sleeping monitor loop.
        /// </summary>
        private volatile bool stopRequested;
        private int delaySeconds;

        // Methods
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static InstanceStartupChecker GetInstance()
        {
            return instance;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal void StartMonitoring(bool a, IAgileLogger b)
        {
            // A true argument skips monitoring, so no thread starts and CanStart keeps its current
            // value.
            if (!a)
            {
                this.stopRequested = false;
                this.logger = b;
                this.monitorThread = new Thread(new ParameterizedThreadStart(this.MonitorLoop));
                this.monitorThread.Start();
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void RequestStop()
        {
            this.stopRequested = true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void MonitorLoop(object a)
        {
            int num = 0;
            while (num < this.delaySeconds)
            {
                // The stop flag is checked once per second, so a stop takes effect within about a
                // second; with delaySeconds of 3, the checks begin after three sleeps.
                Thread.Sleep(1000);
                if (this.stopRequested)
                {
                    return;
                }
                num++;
            }
            string str = Localization.ResourceCipher.ReadEmbeddedString(33418);
            if (this.machineCheckEnabled)
            {
                // CanStart is the negation of MachineHelper.IsGreater for the stored machine code.
                this.CanStart = !MachineHelper.IsGreater(this.MachineCode);
                if (!this.CanStart)
                {
                    this.logger.LogWithTime(str + Localization.ResourceCipher.ReadEmbeddedString(33578));
                    return;
                }
            }
            try
            {
                // If the first address throws, the second is tried; if both throw, CanStart keeps
                // whatever value it had before this step.
                this.CanStart = this.AllowStartNewInstance(Localization.ResourceCipher.ReadEmbeddedString(33592));
            }
            catch
            {
                try
                {
                    this.CanStart = this.AllowStartNewInstance(Localization.ResourceCipher.ReadEmbeddedString(33682));
                }
                catch
                {
                }
            }
            if (!this.CanStart)
            {
                this.logger.LogWithTime(str + Localization.ResourceCipher.ReadEmbeddedString(33770));
                return;
            }
            // Only a Registered activation goes on to the host check; any other state leaves the
            // remote result in place.
            if (this.activationState != jyNpMxLDL2On9bSsd6J.ActivationState.Registered)
            {
                return;
            }
            this.CanStart = this.CheckHost(this.expectedAssemblyValue);
            if (!this.CanStart)
            {
                this.logger.LogWithTime(str + Localization.ResourceCipher.ReadEmbeddedString(33784));
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool CheckHost(string a)
        {
            // Unless InstanceKey equals the embedded value, only the entry assembly is compared.
            if (this.InstanceKey != Localization.ResourceCipher.ReadEmbeddedString(33798))
            {
                Assembly entryAssembly = Assembly.GetEntryAssembly();
                return this.AssemblyValueMatches(entryAssembly, a);
            }
            // For that key, any loaded assembly whose value matches is enough, and signed files in
            // the base directory are the last resort.
            Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();
            int num3 = assemblies.Length;
            for (int j = 0; j < num3; j++)
            {
                Assembly assembly2 = assemblies[j];
                if (this.AssemblyValueMatches(assembly2, a))
                {
                    return true;
                }
            }
            string serialNumber = Localization.ResourceCipher.ReadEmbeddedString(33814);
            string publicKey = Localization.ResourceCipher.ReadEmbeddedString(33882);
            string[] files = Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory);
            int length = files.Length;
            for (int i = 0; i < length; i++)
            {
                string str = files[i];
                if (this.IsSignedBy(str, serialNumber, publicKey))
                {
                    return true;
                }
            }
            return false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool IsSignedBy(string a, string b, string c)
        {
            bool flag;
            try
            {
                // Unsigned or unreadable files throw here, and the catch turns that into false.
                X509Certificate certificate = X509Certificate.CreateFromSignedFile(a);
                // The file passes only if its signing certificate matches both the expected serial
                // number and the expected public key string.
                flag = ((certificate != null) && (new X509Certificate2(certificate).SerialNumber == b)) && (new X509Certificate2(certificate).GetPublicKeyString() == c);
            }
            catch (Exception)
            {
                flag = false;
            }
            return flag;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool AssemblyValueMatches(Assembly a, string b)
        {
            string str = null;
            // FullName is split on commas and each part trimmed; the first part starting with the
            // prefix gives the rest of that part, so with prefix "Key=" a part "Key=xyz" yields
            // "xyz".
            string[] strArray = a.FullName.Split(new char[] { ',' });
            string text1 = Localization.ResourceCipher.ReadEmbeddedString(34966);
            for (int index = 0; index < strArray.Length; index++)
            {
                string str3 = strArray[index].Trim();
                if (str3.StartsWith(text1))
                {
                    str = str3.Substring(text1.Length);
                    break;
                }
            }
            // If no part starts with the prefix, str stays null and matches only a null b.
            return (str == b);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool AllowStartNewInstance(string wsAddr)
        {
            // The server URL and InstanceKey are sent; a non-bool reply fails the cast and throws
            // to the caller.
            return (bool)RemoteCalls.RemoteCaller.SendRequest(wsAddr, Localization.ResourceCipher.ReadEmbeddedString(35000), new object[] { ConfigHolder.EndpointSelector.ServerUrl, this.InstanceKey });
        }

        /// <summary>
        /// Correct time
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private DateTime GetTime()
        {
            DateTime now = DateTime.Now;
            try
            {
                // Any failure of the remote call leaves the local DateTime.Now as the result.
                now = (DateTime)RemoteCalls.RemoteCaller.SendRequest(Localization.ResourceCipher.ReadEmbeddedString(33592), Localization.ResourceCipher.ReadEmbeddedString(35046), null);
            }
            catch (Exception)
            {
            }
            return now;
        }
    }
}

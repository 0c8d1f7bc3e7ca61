using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Diagnostics;
using System.Threading;

using ESBasic;
using ESBasic.Loggers;

namespace LicenseCheck
{
  internal class AuthorizationMonitor
  {
    protected string PrimaryAddress;
    protected string SecondaryAddress;
    private bool authorized;
    private bool deviceValid;
    private Licensing3.AuthState authState;
    protected string LicenseKey;
    private int checkInterval = 60000;
    private Thread workerThread;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private CbGeneric<bool, bool> statusChanged;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private static CbGeneric<int> errorReported;
    private IAgileLogger logger;
    private volatile bool stopping = false;
    private int randomDelay;
    private int cycleCount = 0;
    private bool? lastReportedState = new bool?();
    private DateTime lastCheckTime;
    private int lastOfflineDays;
    private DateTime startTime;
    private int startupDelaySeconds = 12;
    private int deviceMissCount = 0;
    private bool deviceChecked = false;
    private bool deviceFound = false;
    [MethodImpl(MethodImplOptions.NoInlining)]
    internal void AddStatusChangedHandler(CbGeneric<bool, bool> a)
    {
      CbGeneric<bool, bool> b = this.statusChanged;
      CbGeneric<bool, bool> c;
      do
      {
        c = b;
        CbGeneric<bool, bool> d = (CbGeneric<bool, bool>)System.Delegate.Combine((System.Delegate)c, (System.Delegate)a);
        b = Interlocked.CompareExchange<CbGeneric<bool, bool>>(ref this.statusChanged, d, c);
      }
      while ((object)b != (object)c);
    }
    [MethodImpl(MethodImplOptions.NoInlining)]
    internal void RemoveStatusChangedHandler(CbGeneric<bool, bool> a)
    {
      CbGeneric<bool, bool> b = this.statusChanged;
      CbGeneric<bool, bool> c;
      do
      {
        c = b;
        CbGeneric<bool, bool> d = (CbGeneric<bool, bool>)System.Delegate.Remove((System.Delegate)c, (System.Delegate)a);
        b = Interlocked.CompareExchange<CbGeneric<bool, bool>>(ref this.statusChanged, d, c);
      }
      while ((object)b != (object)c);
    }
    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static void AddErrorReportedHandler(CbGeneric<int> a)
    {
      CbGeneric<int> b = AuthorizationMonitor.errorReported;
      CbGeneric<int> c;
      do
      {
        c = b;
        CbGeneric<int> d = (CbGeneric<int>)System.Delegate.Combine((System.Delegate)c, (System.Delegate)a);
        b = Interlocked.CompareExchange<CbGeneric<int>>(ref AuthorizationMonitor.errorReported, d, c);
      }
      while ((object)b != (object)c);
    }
    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static void RemoveErrorReportedHandler(CbGeneric<int> a)
    {
      CbGeneric<int> b = AuthorizationMonitor.errorReported;
      CbGeneric<int> c;
      do
      {
        c = b;
        CbGeneric<int> d = (CbGeneric<int>)System.Delegate.Remove((System.Delegate)c, (System.Delegate)a);
        b = Interlocked.CompareExchange<CbGeneric<int>>(ref AuthorizationMonitor.errorReported, d, c);
      }
      while ((object)b != (object)c);
    }
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool IsActive()
    {
      return this.authorized && this.deviceValid;
    }
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void UpdateStatus(bool authorizedNow, bool deviceValidNow)
    {
      if (this.authorized == authorizedNow && this.deviceValid == deviceValidNow)
        return;
      this.authorized = authorizedNow;
      this.deviceValid = deviceValidNow;
      if (this.statusChanged != null)
        this.statusChanged(this.authorized, this.deviceValid);
    }
    [MethodImpl(MethodImplOptions.NoInlining)]
    internal void StartWorker()
    {
      this.stopping = false;
      this.workerThread = new Thread(new ParameterizedThreadStart(this.RunWorker));
      this.workerThread.Start();
    }
    [MethodImpl(MethodImplOptions.NoInlining)]
    internal void StopWorker()
    {
      if (this.stopping)
        return;
      this.stopping = true;
      try
      {
        this.UnregisterInstance(this.PrimaryAddress);
      }
      catch (Exception)
      {
        try
        {
          this.UnregisterInstance(this.SecondaryAddress);
        }
        catch (Exception)
        {
        }
      }
    }
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void UnregisterInstance(string wsAddr)
    {
      RemoteCalls.RemoteCaller.SendRequest(wsAddr, Localization.ResourceCipher.ReadEmbeddedString(35484), new object[3]{ (object) ConfigHolder.EndpointSelector.ServerUrl, (object) this.LicenseKey, (object) RuntimeIdentity.ProcessContext.RandomId });
    }
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void RunWorker(object state)
    {
      Random random = new Random();
      this.randomDelay = random.Next(3, 20);
      for (int i = 0; i < this.startupDelaySeconds; i++)
      {
        Thread.Sleep(1000);
        if (this.stopping)
          return;
      }

      while (!this.stopping)
      {
        bool authorizedNow = true;
        try
        {
          authorizedNow = this.CheckAuthorizedUser(this.PrimaryAddress);
          this.lastCheckTime = DateTime.Now;
        }
        catch (Exception)
        {
          try
          {
            authorizedNow = this.CheckAuthorizedUser(this.SecondaryAddress);
            this.lastCheckTime = DateTime.Now;
          }
          catch (Exception)
          {
            authorizedNow = true;
          }
        }

        bool deviceValidNow = true;
        if (this.authState == Licensing3.AuthState.DeviceBoundReported || this.authState == Licensing3.AuthState.DeviceBound)
          deviceValidNow = this.CheckDevice();

        if (this.authState == Licensing3.AuthState.OfflineLimited)
        {
          TimeSpan elapsed = DateTime.Now - this.lastCheckTime;
          if (elapsed.TotalDays >= 2.0)
          {
            authorizedNow = false;
            if (this.authorized)
              this.logger.LogWithTime(Localization.ResourceCipher.ReadEmbeddedString(35524));
          }
        }

        if (this.authState == Licensing3.AuthState.OfflineReported || this.authState == Licensing3.AuthState.DeviceBoundReported)
        {
          TimeSpan offline = DateTime.Now - this.lastCheckTime;
          int offlineDays = (int) offline.TotalDays;
          if (offlineDays > this.lastOfflineDays)
          {
            this.lastOfflineDays = offlineDays;
            if (AuthorizationMonitor.errorReported != null)
            {
              try
              {
                AuthorizationMonitor.errorReported(RuntimeIdentity.ProcessContext.RandomId);
              }
              catch
              {
              }
            }
          }
        }

        this.UpdateStatus(authorizedNow, deviceValidNow);
        Thread.Sleep(this.checkInterval);
        ++this.cycleCount;
      }
    }
    [MethodImpl(MethodImplOptions.NoInlining)]
    private bool CheckDevice()
    {
      string label;
      if (!this.deviceChecked)
      {
        this.deviceChecked = true;
        bool found = DongleLicensing.DongleAccess.TryGetKey(this.LicenseKey, out label);
        if (found)
          this.deviceFound = true;
        return found;
      }
      if (DongleLicensing.DongleAccess.TryGetKey(this.LicenseKey, out label))
      {
        this.deviceFound = true;
        this.deviceMissCount = 0;
        return true;
      }
      if (!this.deviceFound)
        return false;
      ++this.deviceMissCount;
      return this.deviceMissCount < 15;
    }
    [MethodImpl(MethodImplOptions.NoInlining)]
    internal bool TryFetchServerTime()
    {
      DateTime dateTime = DateTime.Now;
      try
      {
        dateTime = (DateTime) RemoteCalls.RemoteCaller.SendRequest(this.PrimaryAddress, Localization.ResourceCipher.ReadEmbeddedString(35046), (object[]) null);
        return true;
      }
      catch
      {
      }
      try
      {
        dateTime = (DateTime) RemoteCalls.RemoteCaller.SendRequest(this.SecondaryAddress, Localization.ResourceCipher.ReadEmbeddedString(35046), (object[]) null);
        return true;
      }
      catch (Exception)
      {
        return false;
      }
    }
    [MethodImpl(MethodImplOptions.NoInlining)]
    internal void ReportError(int a, string b, int c)
    {
      b = string.Format(Localization.ResourceCipher.ReadEmbeddedString(35626), (object) b, (object) BeaconMessageType.FixedSize);
      try
      {
        RemoteCalls.RemoteCaller.SendRequest(this.PrimaryAddress, Localization.ResourceCipher.ReadEmbeddedString(35644), new object[5]{ (object) ConfigHolder.EndpointSelector.ServerUrl, (object) Licensing2.LicenseChecker.GetInstance().ProductKey, (object) a, (object) b, (object) c });
      }
      catch
      {
        try
        {
          RemoteCalls.RemoteCaller.SendRequest(this.SecondaryAddress, Localization.ResourceCipher.ReadEmbeddedString(35644), new object[5]{ (object) ConfigHolder.EndpointSelector.ServerUrl, (object) Licensing2.LicenseChecker.GetInstance().ProductKey, (object) a, (object) b, (object) c });
        }
        catch
        {
        }
      }
    }
    [MethodImpl(MethodImplOptions.NoInlining)]
    private bool CheckAuthorizedUser(string wsAddr)
    {
      return (bool) RemoteCalls.RemoteCaller.SendRequest(wsAddr, Localization.ResourceCipher.ReadEmbeddedString(35676), new object[7]{ (object) RuntimeIdentity.ProcessContext.RandomId, (object) ConfigHolder.EndpointSelector.ServerUrl, (object) RuntimeIdentity.ProcessContext.ExecutablePath, (object) this.LicenseKey, (object) "", (object) RuntimeIdentity.ProcessContext.LocalIpAddress, (object) RuntimeIdentity.ProcessContext.SessionToken });
    }
  }
}

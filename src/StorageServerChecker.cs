/*
 * Checks whether a local storage server answers by opening a fresh control session, waiting for a
 * connect or authenticate reply, then sending heartbeats with retries. A timer calls OnTimer every
 * interval, and OnTimer runs CheckHeartBeat unless an earlier tick is still running. Replies
 * arrive through session_Response, which stores the latest code in m_ResCode and signals the
 * matching wait handle. The waiting methods reset their handle before each request and judge
 * success from m_ResCode once the wait ends. Each check tears down its session and raises Event
 * with the result.
 */
using ServerCheck.EventArgs;
using System;
using ServerCheck.Enumerations;
using MSLib.Units;
using MSLib.MSInfo;


namespace ServerCheck
{
    public class CheckEventArgs : System.EventArgs
    {
        /// <summary>
        /// True only when both the connect step and a heartbeat succeeded.
        /// </summary>
        public bool ResponseCode { get; set; }
    }

    public class StrgServerChecker
    {
        public delegate void EventSink(CheckEventArgs e);

        /// <summary>
        /// Raised synchronously at the end of each CheckHeartBeat, on whichever thread ran it,
        /// which is the timer thread for timer-driven checks.
        /// </summary>
        public event EventSink Event = null;

        StorageControlSession session;

        System.Threading.Timer m_Timer;
        readonly object m_TimerLock = new object();

        /// <summary>
        /// The latest reply code, written by session_Response and read by the waiting methods; it
        /// is reset to Default before each connect.
        /// </summary>
        ResponseCode m_ResCode;

        /// <summary>
        /// Both handles start signalled, and each request resets its handle first so that a stale
        /// signal cannot end the next wait early.
        /// </summary>
        System.Threading.ManualResetEvent m_ResponseEvent_Connect;
        System.Threading.ManualResetEvent m_ResponseEvent_HeartBeat;

        /// <summary>
        /// All four times are in milliseconds: the check interval, the connect wait, the wait per
        /// heartbeat attempt, and the number of heartbeat attempts.
        /// </summary>
        int m_nCheckTime = 10000;
        int m_nConnectionTime = 10000;
        int m_nHeartBeatTime = 10000;
        int m_nHeartBeatRetry = 3;

        public StrgServerChecker()
        {
            m_ResCode = ResponseCode.Default;

            m_ResponseEvent_Connect = new System.Threading.ManualResetEvent(true);
            m_ResponseEvent_HeartBeat = new System.Threading.ManualResetEvent(true);
        }

        public StrgServerChecker(int nCheckTime, int nConnectionTime, int HeartBeatTime, int HeartBeatRetry)
        {
            m_nCheckTime = nCheckTime;
            m_nConnectionTime = nConnectionTime;
            m_nHeartBeatTime = HeartBeatTime;
            m_nHeartBeatRetry = HeartBeatRetry;

            m_ResCode = ResponseCode.Default;

            m_ResponseEvent_Connect = new System.Threading.ManualResetEvent(true);
            m_ResponseEvent_HeartBeat = new System.Threading.ManualResetEvent(true);

            NVRUtil.OutputDebugString("### new StrgServerChecker", "NULL", "NULL", (int)MSLib.Debugger.DebugLevel.L5_Information);

        }

        /// <summary>
        /// The seed is year*1000000 + month*10000 + day*100 + hour in UTC, so every call within the
        /// same UTC hour yields the same id, drawn from [1000000, Int32.MaxValue).
        /// </summary>
        private string GetTempId()
        {
            DateTime dt = System.DateTime.UtcNow;
            int iKey = dt.Year * 1000000 + dt.Month * 10000 + dt.Day * 100 + dt.Hour;
            System.Random random = new System.Random(iKey);
            return random.Next(1000000, System.Int32.MaxValue).ToString();
        }

        /// <summary>
        /// A non-positive nTime keeps the current interval. Any running timer is stopped first so
        /// that only one exists, and the first tick comes after one full interval.
        /// </summary>
        public void StartTimer(int nTime)
        {
            if (nTime > 0)
                m_nCheckTime = nTime;
            StopTimer();
            m_Timer = new System.Threading.Timer(new System.Threading.TimerCallback(OnTimer), this, m_nCheckTime, m_nCheckTime);
        }

        public void StopTimer()
        {
            if (m_Timer != null)
            {
                // Stops further ticks. Dispose(WaitHandle) signals only after any callback already
                // in progress has finished, so no OnTimer runs once this method returns.
                m_Timer.Change(System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite);
                System.Threading.WaitHandle destroyEvent = new System.Threading.AutoResetEvent(false);
                m_Timer.Dispose(destroyEvent);
                destroyEvent.WaitOne(System.Threading.Timeout.Infinite, false);
                destroyEvent.Close();
                m_Timer = null;
            }

        }

        /// <summary>
        /// Called before each connect and after each check, so every check uses a brand-new
        /// session.
        /// </summary>
        private void InitSession()
        {
            if (session != null)
            {
                session.RequestDisconnect();
                session = null;
            }
        }

        private bool ConnectSession(int nTime)
        {
            InitSession();

            // Falls back to 4505 when the ini value is missing or unparsable; the session connects
            // to the next port up, so 4505 connects to 4506.
            int nMasterPort = 4505;
            try
            {
                nMasterPort = System.Int32.Parse(MSInfoManager.IniReadValue(MSInfoManager.CommonSession, "MasterPort"));
            }
            catch(System.Exception)
            {
                NVRUtil.OutputDebugString("[ERROR] CheckHeartBeat ConnectSession MasterPort", "NULL", "NULL", (int)MSLib.Debugger.DebugLevel.L5_Information);
            }
            session = new StorageControlSession("127.0.0.1", nMasterPort + 1, GetTempId(), "", VNPE_MODE.MODE_WEB_SETUP);
            session.Response += new ControlSession.DeviceEventSink(session_Response);

            // Resetting the code and the handle before RequestConnect matters because a reply that
            // arrived before the reset would otherwise be lost.
            m_ResCode = ResponseCode.Default;
            m_ResponseEvent_Connect.Reset();
            session.RequestConnect();

            // The wait ends on Connect_Failed, Authenticate_OK or Authenticate_Failed, or on
            // timeout. The outcome is read from m_ResCode rather than from WaitOne's return.
            // MediaInfo_OK signals nothing, so it counts only if it is the latest code when the
            // wait ends.
            m_ResponseEvent_Connect.WaitOne(nTime);

            if (m_ResCode == ResponseCode.Authenticate_OK || m_ResCode == ResponseCode.MediaInfo_OK)
                return true;

            NVRUtil.OutputDebugString("CheckHeartBeat ConnectSession false RES : " + m_ResCode, "NULL", "NULL", (int)MSLib.Debugger.DebugLevel.L5_Information);
            return false;
        }


        /// <summary>
        /// Makes up to nRetry attempts, each waiting up to nTime, and returns true on the first
        /// HeartBeat_Ok. If nRetry is 0 it returns false without sending anything. Exceptions end
        /// the loop and give false. With the defaults, the worst case is 3 × 10000 ms.
        /// </summary>
        private bool SendHeartBeat(int nTime, int nRetry)
        {
            try
            {
                for (int i = 0; i < nRetry; i++)
                {
                    if (session == null)
                    {
                        NVRUtil.OutputDebugString("CheckHeartBeat SendHeartBeat false session==null", "NULL", "NULL", (int)MSLib.Debugger.DebugLevel.L5_Information);
                        return false;
                    }

                    m_ResponseEvent_HeartBeat.Reset();
                    session.RequestHeartBeat();

                    m_ResponseEvent_HeartBeat.WaitOne(nTime);

                    if (m_ResCode == ResponseCode.HeartBeat_Ok)
                        return true;
                }
            }
            catch (System.Exception)
            {
            }
            NVRUtil.OutputDebugString("CheckHeartBeat SendHeartBeat false RES : " + m_ResCode, "NULL", "NULL", (int)MSLib.Debugger.DebugLevel.L5_Information);
            return false;
        }

        /// <summary>
        /// TryEnter does not block, so a tick that fires while a check is still running is skipped
        /// rather than queued. A check can take 10000 ms for the connect plus 30000 ms for
        /// heartbeats, which is longer than the 10000 ms interval. Direct calls to CheckHeartBeat
        /// do not take this lock.
        /// </summary>
        private void OnTimer(object state)
        {
            if (!System.Threading.Monitor.TryEnter(m_TimerLock))
                return;
            try
            {
                CheckHeartBeat();
            }
            finally
            {
                System.Threading.Monitor.Exit(m_TimerLock);
            }
        }

        public bool CheckHeartBeat()
        {
            bool isStableSystem = false;
            NVRUtil.OutputDebugString( "CheckHeartBeat Start", "NULL", "NULL", (int)MSLib.Debugger.DebugLevel.L5_Information);

            if (ConnectSession(m_nConnectionTime))
            {
                if (!SendHeartBeat(m_nHeartBeatTime, m_nHeartBeatRetry))
                {
                    NVRUtil.OutputDebugString( "CheckHeartBeat SendHeartBeat false", "NULL", "NULL", (int)MSLib.Debugger.DebugLevel.L5_Information);
                }
                else
                {
                    isStableSystem = true;
                }
            }
            NVRUtil.OutputDebugString("CheckHeartBeat End : " + isStableSystem, "NULL", "NULL", (int)MSLib.Debugger.DebugLevel.L5_Information);

            // The session is torn down whether the check passed or failed.
            InitSession();

            CheckEventArgs checkEvent = new CheckEventArgs();
            checkEvent.ResponseCode = isStableSystem;

            // Subscribers are notified on failure as well as on success.
            if (Event != null)
                Event(checkEvent);

            return isStableSystem;

        }

        private void Log(string log)
        {
        }

        void session_Response(ServerCheck.EventArgs.DeviceEventArgs e)
        {
            // The code is stored before the Set call, so a waiter that wakes always sees the reply
            // that woke it; codes not listed below only update m_ResCode.
            m_ResCode = e.ResponseCode;
            switch (e.ResponseCode)
            {
                case ResponseCode.HeartBeat_Ok:
                    m_ResponseEvent_HeartBeat.Set();
                    break;

                case ResponseCode.HeartBeat_Failed:
                    m_ResponseEvent_HeartBeat.Set();
                    break;

                case ResponseCode.Connect_Failed:
                    m_ResponseEvent_Connect.Set();
                    break;

                case ResponseCode.Authenticate_OK:
                    m_ResponseEvent_Connect.Set();
                    break;

                case ResponseCode.Authenticate_Failed:
                    m_ResponseEvent_Connect.Set();
                    break;

                default:
                    break;
            }
        }
    }
}

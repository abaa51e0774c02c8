using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Xml;
using Xunit;

namespace VisioTask.Tests.VisioTask
{
    /// <summary>
    /// Registration for the installer against the licence server stand-in, and the
    /// trial period, kept in the Settings table that SystemManagement reads.
    /// </summary>
    public class LicenceTests
    {
        static string ResultFile
        {
            // The program writes this file for the installer. Tests delete it before and after, so
            // a stale copy is never read.
            get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "initialLoading.res"); }
        }

        static int FreePort()
        {
            // Port 0 lets the system pick a free port. The listener is stopped so the port can be
            // bound again.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// Reads the result as the installer does after `--registerbase`.
        /// </summary>
        static string ReadResultAsTheInstaller()
        {
            using (XmlReader reader = XmlReader.Create(ResultFile))
            {
                // Moves to the first result element, then reads its text.
                reader.ReadToDescendant("result");
                return reader.ReadElementString("result");
            }
        }

        [Fact]
        public void RegisterBase_RefusedByTheLicenceServer_WritesItsCodeForTheInstaller_AndStaysFree()
        {
            using (TestDatabase db = new TestDatabase())
            {
                DbQueue.Ready();
                string prefix = "http://localhost:" + FreePort() + "/visiotask/register/";
                // The program reads the server URL from the Settings table, so it is pointed at
                // the local listener.
                db.Execute("INSERT INTO Settings ([name], [value]) VALUES ('LicenceServerUrl', @url)", "@url", prefix);
                File.Delete(ResultFile);
                HttpListener server = LicenceServerStandIn.Program.Start(prefix);
                try
                {
                    DbQueue.Run(() => SystemManagement.InstallerRegisterBase("ABCD-EFGH", "ann@example.com", "Ann"));
                }
                finally
                {
                    // Stopped in finally, so the port is freed even when the call throws or times
                    // out.
                    server.Stop();
                }

                // The file holds the error code as its integer value.
                Assert.Equal(((int)ErrCodesConst.errWrongRegKey).ToString(), ReadResultAsTheInstaller());
                Assert.Equal(ErrCodesConst.errFreeVersion, SystemManagement.baseStatus);
                Assert.Equal("", SystemManagement.RegName);
                DbQueue.Flush();
                // Flushed first, so a queued write of baseStatus would have landed. None did: a
                // refused key leaves the base free.
                Assert.Null(db.Execute("SELECT [value] FROM Settings WHERE [name]='baseStatus'"));
                File.Delete(ResultFile);
            }
        }

        [Fact]
        public void RegisterBase_WithNoServerAnswering_ReportsUnknown()
        {
            using (TestDatabase db = new TestDatabase())
            {
                DbQueue.Ready();
                // Nothing listens on this port, so the request cannot connect.
                db.Execute("INSERT INTO Settings ([name], [value]) VALUES ('LicenceServerUrl', @url)", "@url", "http://localhost:" + FreePort() + "/visiotask/register/");
                File.Delete(ResultFile);

                DbQueue.Run(() => SystemManagement.InstallerRegisterBase("ABCD-EFGH", "ann@example.com", "Ann"));

                Assert.Equal(((int)ErrCodesConst.errUnknown).ToString(), ReadResultAsTheInstaller());
                Assert.Equal(ErrCodesConst.errFreeVersion, SystemManagement.baseStatus);
                File.Delete(ResultFile);
            }
        }

        [Fact]
        public void FirstStart_RecordsTheInstallDate_AndIsInsideTheTrial()
        {
            using (TestDatabase db = new TestDatabase())
            {
                DbQueue.Ready();
                bool expired = true;
                // With no installDate row, this first check falls inside the trial and records
                // today.
                DbQueue.Run(() => expired = SystemManagement.CheckIsExpired());
                Assert.False(expired);

                DbQueue.Flush();
                string recorded = (string)db.Execute("SELECT [value] FROM Settings WHERE [name]='installDate'");
                // Recorded in SQLiteCoder.DateFormatString with the invariant culture. Only the
                // date part is compared.
                Assert.Equal(DateTime.Today, DateTime.ParseExact(recorded, SQLiteCoder.DateFormatString, CultureInfo.InvariantCulture).Date);
            }
        }

        [Fact]
        public void CheckIsExpired_CountsTrialDaysFromTheRecordedInstallDate()
        {
            // One day inside the trial, and exactly trialDays. The trial counts as over at
            // trialDays days.
            foreach (int daysAgo in new[] { SystemManagement.trialDays - 1, SystemManagement.trialDays })
            {
                // A fresh database for each case, since each one inserts its own installDate row.
                using (TestDatabase db = new TestDatabase())
                {
                    DbQueue.Ready();
                    string installed = DateTime.Now.AddDays(-daysAgo).ToString(SQLiteCoder.DateFormatString, CultureInfo.InvariantCulture);
                    db.Execute("INSERT INTO Settings ([name], [value]) VALUES ('installDate', @date)", "@date", installed);

                    bool expired = false;
                    DbQueue.Run(() => expired = SystemManagement.CheckIsExpired());

                    Assert.Equal(daysAgo >= SystemManagement.trialDays, expired);
                }
            }
        }

        [Fact]
        public void InstallDateThatCannotBeRead_EndsTheTrial_AndIsNotRecordedAnew()
        {
            using (TestDatabase db = new TestDatabase())
            {
                DbQueue.Ready();
                db.Execute("INSERT INTO Settings ([name], [value]) VALUES ('installDate', 'not a date')");

                bool expired = false;
                DbQueue.Run(() => expired = SystemManagement.CheckIsExpired());

                Assert.True(expired);
                DbQueue.Flush();
                // Flushed first. The unreadable value stays, and today is not recorded over it,
                // which would start the trial again.
                Assert.Equal("not a date", db.Execute("SELECT [value] FROM Settings WHERE [name]='installDate'"));
            }
        }
    }
}

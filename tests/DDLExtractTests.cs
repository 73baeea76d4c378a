/*
 * Exercises DDLExtract failure paths that need no running server, checking that failures come back
 * as return values and error text rather than exceptions.
 */
using System.Net;
using System.Net.Sockets;
using SQLServerDDLExtract;
using Xunit;

namespace Tests
{
    public class DDLExtractTests
    {
        [Fact]
        public void DBConnectToClosedPortFailsWithLastError()
        {
            // Port 0 lets the OS pick a free port, and stopping the listener leaves it closed, so
            // the connect is refused.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            DDLExtract extract = new DDLExtract();

            Assert.False(extract.DBConnect("127.0.0.1," + port, "sa", "pw"));
            Assert.False(string.IsNullOrEmpty(extract.GetLastError()));
        }

        [Fact]
        public void MethodsWithoutConnectionReportFailure()
        {
            DDLExtract extract = new DDLExtract();

            // No DBConnect precedes these, so each method reports failure its own way: an
            // "Internal Error" string or "-1".
            Assert.StartsWith("Internal Error", extract.TableDDL("master", "dbo", "t"));
            Assert.StartsWith("Internal Error", extract.TableDDL("master", "dbo", "t", true));
            Assert.Equal("-1", extract.GetBackupLocation());
            Assert.False(string.IsNullOrEmpty(extract.GetLastError()));
        }
    }
}

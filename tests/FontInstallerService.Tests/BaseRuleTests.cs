/*
 * Tests BaseUtil's response checks directly, without screens or a server. A known status raises
 * BadResponseException carrying the server's message; an unknown status raises a generic message
 * and writes the status to an error log.
 */
using NordeRex;
using System.IO;
using Xunit;

namespace FontInstallerService.Tests
{
    /// <summary>Rules every job rests on: response status, response hash.</summary>
    public class BaseRuleTests
    {
        /// <summary>
        /// Runs before each test, since xUnit creates a new instance for every test.
        /// </summary>
        public BaseRuleTests() => TestEnv.Reset();

        [Fact]
        public void CheckResponse_KnownError_ThrowsServerMessage()
        {
            var ex = Assert.Throws<BadResponseException>(() => BaseUtil.CheckResponse(
                new BaseUtil.BaseInfo { status = BaseUtil.ApiResponseStatus.INVALID_SERIAL_STATUS, message = "シリアル番号が無効です" }));
            Assert.Equal("シリアル番号が無効です", ex.Message);
        }

        [Fact]
        public void CheckResponse_UnknownStatus_ThrowsGenericMessageAndLogs()
        {
            // Console.Out is saved so it can be restored after the error log is written.
            var console = System.Console.Out;
            var ex = Assert.Throws<BadResponseException>(() => BaseUtil.CheckResponse(
                new BaseUtil.BaseInfo { status = "999", message = "server text" }));
            System.Console.SetOut(console); // OutputErrLog leaves Console on its closed log writer
            Assert.StartsWith("アプリケーションに問題が発生しました。", ex.Message);
            // Exactly one error log file is expected in logsPath, and it records the unknown
            // status.
            Assert.Contains("status: 999", File.ReadAllText(Assert.Single(Directory.GetFiles(Setting.logsPath, "errorlog_*.txt"))));
        }

        [Fact]
        public void CheckHash_Missing_Throws()
        {
            // A null hash is rejected.
            Assert.Throws<BadResponseException>(() => BaseUtil.CheckHash(null, "abc"));
        }
    }
}

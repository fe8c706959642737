using FontInstallerSetting;
using NordeRex;
using System.IO;
using Xunit;

namespace FontInstallerService.Tests
{
    /// <summary>Rules every job rests on: response status, response hash, config.xml.</summary>
    public class BaseRuleTests
    {
        public BaseRuleTests() => TestEnv.Reset();

        [Fact]
        public void CheckResponse_Success_Passes()
        {
            BaseUtil.CheckResponse(new BaseUtil.BaseInfo { status = BaseUtil.ApiResponseStatus.SUCCESS_STATUS });
        }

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
            var console = System.Console.Out;
            var ex = Assert.Throws<BadResponseException>(() => BaseUtil.CheckResponse(
                new BaseUtil.BaseInfo { status = "999", message = "server text" }));
            System.Console.SetOut(console); // OutputErrLog leaves Console on its closed log writer
            Assert.StartsWith("アプリケーションに問題が発生しました。", ex.Message);
            Assert.Contains("status: 999", File.ReadAllText(Assert.Single(Directory.GetFiles(Setting.logsPath, "errorlog_*.txt"))));
        }

        [Theory]
        [InlineData("abc", "abd")]
        [InlineData(null, "abc")]
        public void CheckHash_MismatchOrMissing_Throws(string received, string computed)
        {
            Assert.Throws<BadResponseException>(() => BaseUtil.CheckHash(received, computed));
        }

        [Fact]
        public void Config_SaveAndRead_RoundTrips()
        {
            var config = TestEnv.Reset(Product("S1", new SettingType.FontInfo { fontName = "F1", fontFileName = "a.ttf", fontUpdateTime = "2024/01/01" }));

            var read = new SettingAction().Read();

            Assert.Equal(config.uuid, read.uuid);
            Assert.Equal(TestEnv.AppKey, read.appKey);
            var font = Assert.Single(Assert.Single(read.productInfos).fontInfos);
            Assert.Equal(("F1", "a.ttf", "2024/01/01"), (font.fontName, font.fontFileName, font.fontUpdateTime));
        }

        [Fact]
        public void SetProduct_AddsWithNoFontsAndReplacesKeepingFonts()
        {
            TestEnv.Reset(Product("S1", new SettingType.FontInfo { fontName = "F1" }));

            SettingAction.SetProduct(Product("S2", new SettingType.FontInfo { fontName = "X" }));
            SettingAction.SetProduct(new SettingType.ProductInfo { serialNo = "S1", serialToken = "T1-new", productName = "new" });

            var products = new SettingAction().Read().productInfos;
            Assert.Equal(new[] { "S1", "S2" }, System.Array.ConvertAll(products, p => p.serialNo));
            Assert.Equal(("T1-new", "new", "F1"), (products[0].serialToken, products[0].productName, Assert.Single(products[0].fontInfos).fontName));
            Assert.Empty(products[1].fontInfos);
        }

        static SettingType.ProductInfo Product(string serial, params SettingType.FontInfo[] fonts) =>
            new SettingType.ProductInfo { serialNo = serial, serialToken = "T" + serial.Substring(1), productName = "P", fontInfos = fonts };
    }
}

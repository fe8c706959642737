using NordeRex.Model;
using System.Linq;

namespace NordeRex
{
    /// <summary>
    /// config.xmlの製品をシリアル番号で探し、サーバのライセンス情報を返す
    /// </summary>
    class ProductInfoUtil
    {
        /// <summary>
        /// 製品情報取得。シリアルトークンが無い製品、サーバでシリアルか製品が削除された製品は
        /// SerialTokenが空のProductInfoを返す
        /// </summary>
        /// <param name="serialNo">シリアル番号</param>
        public static ProductInfo GetProductInfo(string serialNo)
        {
            var config = new FontInstallerSetting.SettingAction().Read();
            var product = config?.productInfos?.FirstOrDefault(p => p.serialNo == serialNo);
            if (string.IsNullOrEmpty(product?.serialToken))
            {
                // A missing config, an unknown serial or an empty token all give this result. The
                // empty array spares callers a null check.
                return new ProductInfo { SerialNo = serialNo, FontInfos = new ProductInfo.FontInfo[0] };
            }

            ProductInfo productInfo = FontUtil.GetProductLisence(product.serialToken);
            productInfo.SerialNo = serialNo;
            if (productInfo.serialDelFlag || productInfo.productDelFlag)
            {
                // A serial or product deleted on the server is reported like one without a token,
                // but its font list is kept.
                productInfo.SerialToken = string.Empty;
            }
            return productInfo;
        }
    }
}

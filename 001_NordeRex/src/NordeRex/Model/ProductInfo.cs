/*
 * Holds one product as the NordeRex side handles it: almost every value is a string that defaults
 * to empty, with nested font and update-list records. SettingAction.SetLocalFontUpdateTime matches
 * it to stored settings by SerialToken and copies a FontInfo's UpdateDate into the matching
 * fontUpdateTime.
 */
using System;

namespace NordeRex.Model
{
    [Serializable]
    public class ProductInfo
    {
        public string ProductName { get; set; } = string.Empty;

        public string SerialToken { get; set; } = string.Empty;

        public string SerialNo { get; set; } = string.Empty;

        public string Term { get; set; } = string.Empty;

        public string FontsLimit { get; set; } = string.Empty;

        public string FontsUsed { get; set; } = string.Empty;

        public string ExpirationLimit { get; set; } = string.Empty;

        public string TimeLimitOver { get; set; } = string.Empty;

        public string Interval { get; set; } = string.Empty;

        public string IntervalType { get; set; } = string.Empty;

        // 1.0.0.1
        public bool serialDelFlag { get; set; }
        public bool productDelFlag { get; set; }

        /// <summary> シリアル種別 </summary>
        public string SerialType = string.Empty;

        #region フォント無制限関連

        /// <summary> フォント無制限 </summary>
        public const string FONTS_UNLIMITED_COUNT = "-999";

        /// <summary> フォント無制限表示テキスト</summary>
        public const string FONTS_UNLIMITED_TEXT = "無制限";

        #endregion

        public string Hash { get; set; } = string.Empty;

        public string RequestDate { get; set; } = string.Empty;

        public string ActivateDate { get; set; } = string.Empty;

        public string InstallCount { get; set; } = string.Empty;
        /// <summary>
        /// Both of these arrays default to null, unlike the string members, so code reading
        /// FontInfos or UpdateLists must allow for null.
        /// </summary>
        public FontInfo[] FontInfos { get; set; }
        public UpdateList[] UpdateLists { get; set; }
        public string FontType { get; set; } = string.Empty;
        public string OS { get; set; } = string.Empty;
        public string BuyDate { get; set; } = string.Empty;
        public string BuyShop { get; set; } = string.Empty;
        public string ProductUpdateDate { get; set; } = string.Empty;
        public string Salt { get; set; } = string.Empty;


        #region 複製

        /// <summary>
        /// MemberwiseClone makes a shallow copy. Strings and flags are copied, but the FontInfos
        /// and UpdateLists arrays stay shared, so editing an element through the clone also changes
        /// the original.
        /// </summary>
        public ProductInfo Clone()
        {
            return (ProductInfo)MemberwiseClone();
        }

        #endregion


        public class FontInfo
        {
            public string FontFileName { get; set; } = string.Empty;
            public string FontName { get; set; } = string.Empty;
            public string Typeface { get; set; } = string.Empty;
            public string FontType { get; set; } = string.Empty;
            public string Selected { get; set; } = string.Empty;
            public string Active { get; set; } = string.Empty;
            public string Salt { get; set; } = string.Empty;
            /// <summary>
            /// SetLocalFontUpdateTime writes this value into the stored fontUpdateTime of the font
            /// with the same FontName.
            /// </summary>
            public string UpdateDate { get; set; } = string.Empty;
        }

        public class UpdateList
        {
            public string Serial { get; set; }
            public string SerialToken { get; set; }
            public string expirationDate { get; set; }
        }

    }
}

/*
 * Turns a string into a square QR code bitmap using ZXing's BarcodeWriter.
 */
using System.Drawing;
using ZXing;
using ZXing.QrCode;

namespace CaldaVel.Utils
{
    /// <summary>
    /// 二维码生成
    /// </summary>
    public class QrCodeUtil
    {
        /// <summary>
        /// 把 content 编成 size×size 的二维码图片
        /// </summary>
        public static Bitmap Create(string content, int size)
        {
            // UTF-8 lets non-ASCII text such as Chinese survive encoding; Width and Height both
            // take size, so the image is square, and Margin 1 keeps the border narrow.
            BarcodeWriter writer = new BarcodeWriter
            {
                Format = BarcodeFormat.QR_CODE,
                Options = new QrCodeEncodingOptions
                {
                    CharacterSet = "UTF-8",
                    Width = size,
                    Height = size,
                    Margin = 1
                }
            };
            return writer.Write(content);
        }
    }
}

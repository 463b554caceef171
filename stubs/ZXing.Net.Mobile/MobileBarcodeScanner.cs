// Stand-in for the ZXing.Net.Mobile package (not served): the camera scanner. The scan is shown on
// the device's screen, where the user types the code the camera would read.
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DeviceScreen;

namespace ZXing.Mobile
{
    public class MobileBarcodeScanningOptions
    {
        public bool? AutoRotate { get; set; }
        public List<BarcodeFormat> PossibleFormats { get; set; }
    }

    public class MobileBarcodeScanner
    {
        public string TopText { get; set; }
        public string BottomText { get; set; }

        /// <summary>
        /// Null when the user cancels, as when the real scanner is closed without a result.
        /// </summary>
        public async Task<Result> Scan(MobileBarcodeScanningOptions options)
        {
            var asked = Prompts.Ask("scan", TopText, BottomText, "code", "Scan", "Cancel");
            var prompt = Prompts.Pending.LastOrDefault(p => p.Kind == "scan" && p.Title == TopText);
            if (await asked != "Scan")
                return null;
            var formats = options?.PossibleFormats;
            var format = formats == null || formats.Count == 0 || formats.Contains(BarcodeFormat.QR_CODE) ? BarcodeFormat.QR_CODE : formats[0];
            return new Result(prompt?.Input ?? "", null, null, format);
        }
    }
}

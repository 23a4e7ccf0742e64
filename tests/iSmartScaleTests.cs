/*
 * Tests the smart scale through `PosAdDll.dll`, which reads its weight from `PosAdDll.weight` and
 * writes printing to `PosAdDll.out`. The constructor puts back weight 0, deletes the output file,
 * zeroes, clears the tare and resets the offset before initializing. This way no test inherits
 * another's tare, offset or printed text. Results are checked through the boolean returns, the ref
 * messages, the file contents and readings awaited via `Readings`.
 */
using System;
using System.IO;
using System.Threading;
using RennoFen.Retail.EScale.MettlerToledo;
using Xunit;

namespace RennoFen.Retail.EScale.Tests
{
    /// <summary>
    /// 智能秤：经 PosAdDll.dll 替身，重量写入 PosAdDll.weight，打印与钱箱见 PosAdDll.out
    /// </summary>
    public class iSmartScaleTests : IDisposable
    {
        private readonly iSmartScale _scale = iSmartScale.GetInstance();
        private readonly Readings _readings = new Readings();
        private string _message = string.Empty;
        private string _tare = string.Empty;

        public iSmartScaleTests()
        {
            // Weight 0 is written before zeroing, because `ZeroRefusedBeyondRange` shows a zero at
            // weight 1 is refused. The results of these reset calls are ignored.
            Put("0");
            File.Delete("PosAdDll.out");
            _scale.SendZero(ref _message);
            _scale.ClearTare(ref _tare, ref _message);
            _scale.SetPrintOffset(0);
            Assert.True(_scale.InitializeService(_readings.Add, ref _message));
        }

        public void Dispose()
        {
            _scale.Close(ref _message);
        }

        private static void Put(string weight)
        {
            // The file is overwritten on each call, so it always holds a single weight.
            File.WriteAllText("PosAdDll.weight", weight);
        }

        #region 称重
        [Fact]
        public void WeightPutOnAndTakenOff()
        {
            Put("1.25");
            Assert.True(_readings.WaitFor(1.25m, "重量稳定", 0, "无皮重", "非零位", "称重正常"));
            Put("20");
            // A weight of 20 is reported as `过载`, with weight 0, empty tare strings and the result
            // `称重异常`.
            Assert.True(_readings.WaitFor(0, "过载", 0, string.Empty, string.Empty, "称重异常"));
            Put("0");
            Assert.True(_readings.WaitFor(0, "重量稳定", 0, "无皮重", "零位", "称重正常"));
        }

        [Fact]
        public void Zero()
        {
            Put("0.2");
            // A zero at 0.2 is accepted, and the reading drops to 0 with the flag `零位`.
            Assert.True(_scale.SendZero(ref _message));
            Assert.Equal("归零成功", _message);
            Assert.True(_readings.WaitFor(0, "重量稳定", 0, "无皮重", "零位", "称重正常"));
        }

        [Fact]
        public void ZeroRefusedBeyondRange()
        {
            Put("1");
            Assert.False(_scale.SendZero(ref _message));
            Assert.Equal("不和法规，禁止操作", _message);
        }

        [Fact]
        public void Tare()
        {
            Put("0.5");
            Assert.True(_scale.SendTare(ref _tare, ref _message));
            Assert.Equal("去皮成功", _message);
            // The tare string parses to the 0.5 on the platform. The reading then shows net 0 with
            // tare 0.5.
            Assert.Equal(0.5m, decimal.Parse(_tare));
            Assert.True(_readings.WaitFor(0, "重量稳定", 0.5m, "有皮重", "零位", "称重正常"));
        }

        [Fact]
        public void TareOnEmptyPlatform()
        {
            // The platform still holds the constructor's weight 0, so taring is refused with the
            // message `欠载`.
            Assert.False(_scale.SendTare(ref _tare, ref _message));
            Assert.Equal("欠载", _message);
        }

        [Fact]
        public void ClearTare()
        {
            Put("0.5");
            // Its result is ignored, since `Tare` already checks taring.
            _scale.SendTare(ref _tare, ref _message);
            Assert.True(_scale.ClearTare(ref _tare, ref _message));
            // Clearing reports just `成功`, sets the tare text to 0 and brings the 0.5 gross weight
            // back.
            Assert.Equal("成功", _message);
            Assert.Equal(0m, decimal.Parse(_tare));
            Assert.True(_readings.WaitFor(0.5m, "重量稳定", 0, "无皮重", "非零位", "称重正常"));
        }

        [Fact]
        public void NoReadingAfterClose()
        {
            Assert.True(_readings.WaitFor(0, "重量稳定", 0, "无皮重", "零位", "称重正常"));
            Assert.True(_scale.Close(ref _message));
            Assert.Equal("秤体连接关闭成功", _message);
            _readings.Clear();
            // No callback within 500 ms after closing shows that polling has stopped.
            Assert.False(SpinWait.SpinUntil(() => _readings.Count > 0, 500));
        }
        #endregion

        #region 打印标签与钱箱
        [Fact]
        public void PrintLabel()
        {
            Assert.Equal(240, _scale.SetPrintOffset(-2));
            Assert.True(_scale.PrintText("品名 苹果", 1, ref _message));
            // With width 6, `单价 12.00元/kg` is split into `单价 12.` and `00元/kg`, six characters
            // each.
            Assert.True(_scale.PrintTextByPaperWidth("单价 12.00元/kg", 1, 6, ref _message));
            Assert.Equal("打印成功", _message);
            Assert.True(_scale.BeginPrint(1, ref _message));
            Assert.Equal("开始打印", _message);
            // The file is checked after `BeginPrint`. Each composed line appears prefixed by two
            // spaces and ending in a newline.
            Assert.Equal("  品名 苹果\n  单价 12.\n  00元/kg\n", File.ReadAllText("PosAdDll.out"));
        }

        [Fact]
        public void BeginPrintWithNothingComposed()
        {
            // The constructor deleted the output and nothing has been composed, so `BeginPrint`
            // fails.
            Assert.False(_scale.BeginPrint(1, ref _message));
            Assert.Equal("开始打印失败", _message);
        }

        [Fact]
        public void CutPaper()
        {
            Assert.True(_scale.CutPaper(1, ref _message));
            Assert.Equal("切纸成功", _message);
            Assert.Contains("cut", File.ReadAllText("PosAdDll.out"));
        }

        [Fact]
        public void CutPaperOfAnotherPrintType()
        {
            // Cutting succeeds with print type 1 and is refused with print type 2.
            Assert.False(_scale.CutPaper(2, ref _message));
            Assert.Equal("切纸失败", _message);
        }

        [Fact]
        public void OpenCashDrawer()
        {
            Assert.True(_scale.OpenCashDrawerEx(ref _message));
            Assert.Equal("打开钱箱成功", _message);
            // The drawer opening is shown only by the text appended to the output file.
            Assert.Contains("cash drawer opened", File.ReadAllText("PosAdDll.out"));
        }
        #endregion
    }
}

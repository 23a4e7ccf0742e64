/*
 * Tests the serial scale against a Python script started fresh for each test. The script's first
 * output line is the port path handed to `InitializeService`, and weights are fed one per line on
 * its standard input. Callbacks land in `Readings`, whose `WaitFor` polls for up to five seconds
 * for an exact six-value reading. `Dispose` closes the scale and then kills the script.
 */
using System;
using System.Diagnostics;
using System.Threading;
using RennoFen.Retail.EScale.JianYu;
using Xunit;

namespace RennoFen.Retail.EScale.Tests
{
    /// <summary>
    /// 串口秤：经伪终端上的秤体替身 jianyu_scale.py，重量由其标准输入写入
    /// </summary>
    public class JianYuScaleTests : IDisposable
    {
        private readonly JianYuScale _scale = JianYuScale.GetInstance();
        private readonly Readings _readings = new Readings();
        private readonly Process _stub;
        private string _message = string.Empty;

        public JianYuScaleTests()
        {
            // Output is redirected to read the port path, and input is redirected to feed weights.
            var start = new ProcessStartInfo("python3", "jianyu_scale.py") { RedirectStandardInput = true, RedirectStandardOutput = true };
            _stub = Process.Start(start);
            // `ReadLine` blocks until the script prints its port. The assertion makes every test
            // fail if the scale cannot open it.
            Assert.True(_scale.InitializeService(_stub.StandardOutput.ReadLine(), _readings.Add, ref _message));
        }

        public void Dispose()
        {
            // This also runs after tests that have already closed the scale, so its result is
            // ignored.
            _scale.Close(ref _message);
            _stub.Kill();
            _stub.Dispose();
        }

        private void Put(string line)
        {
            _stub.StandardInput.WriteLine(line);
            // `Flush` pushes the line to the script at once instead of leaving it in the writer's
            // buffer.
            _stub.StandardInput.Flush();
        }

        [Fact]
        public void WeightAndGarbledFrame()
        {
            Put("1.25");
            // A newly written weight is first reported as unstable and then as stable, so both
            // readings are awaited in order.
            Assert.True(_readings.WaitFor(1.25m, "不稳定", 0, "无皮重", "非零位", "称重正常"));
            Assert.True(_readings.WaitFor(1.25m, "稳定", 0, "无皮重", "非零位", "称重正常"));
            Put("garbled");
            // A line that is not a number yields weight 0, empty state and tare strings, and the
            // result `称重异常`.
            Assert.True(_readings.WaitFor(0, string.Empty, 0, string.Empty, string.Empty, "称重异常"));
        }

        [Fact]
        public void Zero()
        {
            Put("0.2");
            Assert.True(_readings.WaitFor(0.2m, "稳定", 0, "无皮重", "非零位", "称重正常"));
            Assert.True(_scale.SendZero(ref _message));
            Assert.Equal("归零成功", _message);
            // After zeroing, the 0.2 load reads 0 with the flag `零位`.
            Assert.True(_readings.WaitFor(0, "稳定", 0, "无皮重", "零位", "称重正常"));
        }

        [Fact]
        public void TareThenClearTare()
        {
            Put("0.5");
            Assert.True(_readings.WaitFor(0.5m, "稳定", 0, "无皮重", "非零位", "称重正常"));
            Assert.True(_scale.SendTare(ref _message));
            Assert.Equal("去皮成功", _message);
            Assert.True(_readings.WaitFor(0, "稳定", 0, "有皮重", "零位", "称重正常"));
            // Clearing here stops the final wait from matching the 0.5 reading recorded before the
            // tare.
            _readings.Clear();
            Assert.True(_scale.ClearTare(ref _message));
            Assert.Equal("清皮成功", _message);
            Assert.True(_readings.WaitFor(0.5m, "稳定", 0, "无皮重", "非零位", "称重正常"));
        }

        [Fact]
        public void NoReadingAfterClose()
        {
            // With nothing written yet, the scale reports a stable zero. This proves readings were
            // flowing before the close.
            Assert.True(_readings.WaitFor(0, "稳定", 0, "无皮重", "零位", "称重正常"));
            Assert.True(_scale.Close(ref _message));
            Assert.Equal("秤体连接关闭成功", _message);
            _readings.Clear();
            // No callback within 500 ms of closing shows that readings have stopped.
            Assert.False(SpinWait.SpinUntil(() => _readings.Count > 0, 500));
        }

        [Fact]
        public void PortThatDoesNotExist()
        {
            // The constructor has already opened the script's port, so it is closed before trying
            // a path that does not exist.
            _scale.Close(ref _message);
            Assert.False(_scale.InitializeService("/dev/no-such-port", _readings.Add, ref _message));
            Assert.StartsWith("串口打开失败：", _message);
        }
    }
}

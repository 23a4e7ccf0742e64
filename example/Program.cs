/*
 * Runs one of two scales through a fixed sequence of calls, chosen by the command-line arguments.
 * The first argument picks the scale. The second is either the label text or the serial port. Each
 * step prints the call's result with the message it left in the shared `message` variable, then
 * pauses. Weight readings arrive through `OnWeight`, which prints only readings that differ from
 * the last one printed.
 */
using System;
using System.Threading;
using RennoFen.Retail.EScale.JianYu;
using RennoFen.Retail.EScale.MettlerToledo;

namespace RennoFen.Retail.EScale.Example
{
    /// <summary>
    /// 示例：dotnet run --project example -- ismart "标签内容" 或 -- jianyu 串口
    /// </summary>
    public class Program
    {
        /// <summary>
        /// Holds the last printed reading as the joined text of all six callback values. It is null
        /// until the first callback, so the first reading always prints.
        /// </summary>
        private static string _lastReading;

        /// <summary>
        /// 称重回调：读数变化时打印
        /// </summary>
        private static void OnWeight(decimal weight, string state, decimal tare, string isTare, string isZero, string result)
        {
            // Joins the six values with single spaces, so a change in any one of them, tare flags
            // included, gives a different string.
            var reading = string.Join(" ", weight, state, tare, isTare, isZero, result);
            // A scale that keeps reporting the same values produces a single console line instead
            // of one per callback.
            if (reading != _lastReading)
            {
                _lastReading = reading;
                Console.WriteLine("称重：" + reading);
            }
        }

        /// <summary>
        /// 打印每一步的结果，等一秒以便改变重量
        /// </summary>
        private static void Step(string name, object result, string message)
        {
            Console.WriteLine(name + "：" + result + " " + message);
            Thread.Sleep(1000);
        }

        public static void Main(string[] args)
        {
            string message = string.Empty;
            string tare = string.Empty;
            // Anything other than exactly two arguments with a known first word falls through to
            // the usage line.
            if (args.Length == 2 && args[0] == "ismart")
            {
                // Initialization, which registers `OnWeight`, comes first and `Close` comes last.
                // Zero, tare and clear-tare run before the printing calls.
                var scale = iSmartScale.GetInstance();
                Step("InitializeService", scale.InitializeService(OnWeight, ref message), message);
                Step("SendZero", scale.SendZero(ref message), message);
                // `tare` is passed by reference and printed after the message, so whatever tare
                // text the call leaves in it shows on the same line.
                Step("SendTare", scale.SendTare(ref tare, ref message), message + " " + tare);
                Step("ClearTare", scale.ClearTare(ref tare, ref message), message + " " + tare);
                // `SetPrintOffset` takes no message, so only its integer return is printed, with
                // an empty message.
                Step("SetPrintOffset", scale.SetPrintOffset(-2), string.Empty);
                // `args[1]` is composed twice with font size 1, the second time with a paper width
                // of 8. `BeginPrint` follows, and the tests show it fails when nothing has been
                // composed.
                Step("PrintText", scale.PrintText(args[1], 1, ref message), message);
                Step("PrintTextByPaperWidth", scale.PrintTextByPaperWidth(args[1], 1, 8, ref message), message);
                Step("BeginPrint", scale.BeginPrint(1, ref message), message);
                Step("CutPaper", scale.CutPaper(1, ref message), message);
                Step("OpenCashDrawerEx", scale.OpenCashDrawerEx(ref message), message);
                Step("Close", scale.Close(ref message), message);
            }
            else if (args.Length == 2 && args[0] == "jianyu")
            {
                // The serial port name comes from `args[1]`. These tare calls take no tare
                // reference, so only the message is printed.
                var scale = JianYuScale.GetInstance();
                Step("InitializeService", scale.InitializeService(args[1], OnWeight, ref message), message);
                Step("SendZero", scale.SendZero(ref message), message);
                Step("SendTare", scale.SendTare(ref message), message);
                Step("ClearTare", scale.ClearTare(ref message), message);
                Step("Close", scale.Close(ref message), message);
            }
            else
            {
                Console.WriteLine("用法：ismart \"标签内容\" | jianyu 串口");
            }
        }
    }
}

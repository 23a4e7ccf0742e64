/*
 * Reads weighing data from a scale over a serial port at 9600 baud, 8 data bits, no parity and one
 * stop bit. InitializeService stores the callback and opens the port. After that, each line the
 * scale sends goes through ScaleCOM_DataReceived, which splits it into comma-separated fields and
 * reports weight, stability, tare and zero-position values through the shared callback. SendZero,
 * SendTare, ClearTare and Close all work on the same port object, so without a prior
 * InitializeService the command methods throw inside their try and return false.
 */
using System;
using System.IO.Ports;

namespace RennoFen.Retail.EScale.JianYu
{
    public class JianYuScale
    {
        private static JianYuScale Instance = null;

        private SerialPort ScaleCOM;

        /// <summary>
        /// 单例模式
        /// </summary>
        public static JianYuScale GetInstance()
        {
            if (Instance == null)
            {
                Instance = new JianYuScale();
            }
            return Instance;
        }

        /// <summary>
        /// Static, so every instance shares it and each InitializeService call replaces it; the
        /// arguments are, in order, weight, stability text, tare weight, tare flag text, zero flag
        /// text and overall result text.
        /// </summary>
        private static Action<decimal, string, decimal, string, string, string> _scaleWeightCallbackAction;
        /// <summary>
        /// 打开秤体串口并监听称重数据
        /// </summary>
        public bool InitializeService(string portName, Action<decimal, string, decimal, string, string, string> scaleWeightCallbackAction, ref string message)
        {
            try
            {
                _scaleWeightCallbackAction = scaleWeightCallbackAction;

                var BaudRate = 9600;
                var DataBits = 8;
                var stopBits = StopBits.One;
                var parity = Parity.None;

                ScaleCOM = new SerialPort();
                ScaleCOM.PortName = portName;
                ScaleCOM.BaudRate = BaudRate;
                ScaleCOM.DataBits = DataBits;
                ScaleCOM.StopBits = stopBits;
                ScaleCOM.Parity = parity;
                // The handler is subscribed before Open, so the first line the scale sends already
                // reaches it; message is left unchanged on success.
                ScaleCOM.DataReceived += ScaleCOM_DataReceived;
                ScaleCOM.Open();
                return true;
            }
            catch (Exception ex)
            {
                message = "串口打开失败：" + ex.Message;
                return false;
            }
        }


        #region  接收

        /// <summary>
        /// SerialPort raises this event on a secondary thread, so the callback runs off the
        /// caller's thread; ReadLine blocks until the port's NewLine arrives.
        /// </summary>
        private void ScaleCOM_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {

            string receiveString;
            try
            {
                receiveString = ((SerialPort)sender).ReadLine();
            }
            catch (Exception)
            {
                // 读取中串口被关闭等读取失败时，丢弃本次数据
                return;
            }
            // A usable line has exactly four fields, and the fourth is never read; any other count
            // reports zero weight with an abnormal-weighing result.
            var splitArray = receiveString.Split(new char[] { ',' });
            if (splitArray.Length != 4)
            {
                if (_scaleWeightCallbackAction != null)
                    _scaleWeightCallbackAction(0, string.Empty, 0, string.Empty, string.Empty, "称重异常");
            }
            else
            {
                var weighResult = string.Empty;
                var currWeight = 0m;
                var weightState = string.Empty;
                #region 称体状态
                // ST maps to stable and US to unstable, and both count as normal weighing; any
                // other first field marks the reading as failed and abnormal, but the weight is
                // still parsed and reported.
                weightState = "ST" == splitArray[0]
                    ? "稳定"
                    : "US" == splitArray[0]
                        ? "不稳定"
                        : "失败";
                weighResult = "ST" == splitArray[0]
                    ? "称重正常"
                    : "US" == splitArray[0]
                        ? "称重正常"
                        : "称重异常";
                #endregion
                // Spaces inside the field are removed first, and a failed parse sets currWeight to
                // 0, which then reads as zero position; for example, fields ST, NT and " 1.250"
                // give 1.250, stable, tare present and non-zero.
                decimal.TryParse(splitArray[2].Replace(" ", "").Trim(), out currWeight);
                #region 是否归零位
                string isZero = 0 == currWeight
                                 ? "零位"
                                 : "非零位";
                #endregion

                // Tare weight is not taken from the line, so the callback receives 0 here; if the
                // second field is neither GS nor NT, the tare flag stays empty.
                var tareWeight = 0m;
                string isTare = string.Empty;
                if (splitArray[1] == "GS")
                {
                    isTare = "无皮重";
                }
                if (splitArray[1] == "NT")
                {
                    isTare = "有皮重";
                }
                if (_scaleWeightCallbackAction != null)
                    _scaleWeightCallbackAction(currWeight, weightState, tareWeight, isTare, isZero, weighResult);
            }
        }
        #endregion

        #region 归零
        /// <summary>
        /// 归零
        /// </summary>
        public bool SendZero(ref string message)
        {
            try
            {
                // WriteLine appends the port's NewLine; true only means the command was written,
                // because no reply is awaited.
                ScaleCOM.WriteLine("Z");
                message = "归零成功";
                return true;
            }
            catch (Exception ex)
            {
                message = "归零异常：" + ex.Message;
                return false;
            }
        }
        #endregion

        #region 去皮
        /// <summary>
        /// 去皮
        /// </summary>
        public bool SendTare(ref string message)
        {
            try
            {
                ScaleCOM.WriteLine("T");
                message = "去皮成功";
                return true;
            }
            catch (Exception ex)
            {
                message = "去皮异常：" + ex.Message;
                return false;
            }
        }
        #endregion

        #region 清除皮重
        /// <summary>
        /// 清除皮重
        /// </summary>
        public bool ClearTare(ref string message)
        {
            try
            {
                ScaleCOM.WriteLine("T");
                message = "清皮成功";
                return true;
            }
            catch (Exception ex)
            {
                message = "清皮异常：" + ex.Message;
                return false;
            }
        }
        #endregion

        #region 关闭程序
        /// <summary>
        /// 关闭程序
        /// </summary>
        public bool Close(ref string message)
        {
            try
            {
                // If InitializeService was never called there is no port to close, and the method
                // still reports success.
                if (ScaleCOM != null)
                    ScaleCOM.Close();
                message = "秤体连接关闭成功";
                return true;
            }
            catch (Exception ex)
            {
                message = "秤体连接关闭异常：" + ex.Message;
                return false;
            }
        }
        #endregion
    }
}

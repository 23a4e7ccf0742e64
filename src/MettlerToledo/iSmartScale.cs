/*
 * Polls a scale every 100 ms through PosAdDllDeclare and turns each status reply into weight,
 * stability, tare and zero-position values for one shared callback. It also wraps the same
 * library's zero, tare, clear-tare, label printing, paper cutting and cash drawer calls.
 * InitializeService stores the callback and starts the polling timer, and Close stops and disposes
 * that timer. Each command method makes one library call on the caller's thread and treats HS_OK
 * as success; the zero and tare methods also translate known error codes into messages.
 */
using System;
using System.Text;

namespace RennoFen.Retail.EScale.MettlerToledo
{
    public class iSmartScale
    {
        #region 变量
        /// <summary>
        /// 秤体返回正确码
        /// </summary>
        const int HS_OK = 240;
        /// <summary>
        /// 秤体返回错误码
        /// </summary>
        const int HS_ERROR = 255;
        /// <summary>
        /// 秤体计数显示为零
        /// </summary>
        const double ZERO = 0;
        private static iSmartScale Instance = null;
        /// <summary>
        /// Static and shared by all instances; the timer callback invokes it without a null check,
        /// so it has to be set before the timer starts.
        /// </summary>
        private static Action<decimal, string, decimal, string, string, string> _scaleWeightCallbackAction;

        /// <summary>
        /// 单例模式
        /// </summary>
        public static iSmartScale GetInstance()
        {
            if (Instance == null)
            {
                Instance = new iSmartScale();
            }
            return Instance;
        }
        #endregion

        #region  获取动态参数
        private System.Threading.Timer ScaleWeightTimer;

        /// <summary>
        /// Runs on a thread-pool thread at every tick, and ticks can overlap if a read takes longer
        /// than the 100 ms period; each error path reports the untouched zero weights and empty
        /// flags.
        /// </summary>
        private void TimerThread_ScaleWeightMethod(object state)
        {
            int iReturnCode = 0;
            byte[] buf = new byte[32];
            string weighResult = string.Empty;
            decimal currWeight = 0;
            string weightState = string.Empty;
            decimal tareWeight = 0;
            string isZero = string.Empty;
            string isTare = string.Empty;
            // The 32-byte buffer is read as follows: byte 0 holds status bits, bytes 1 to 6 the
            // weight text, and bytes 9 to 23 the tare text.
            iReturnCode = PosAdDllDeclare.read_standard_stdcall(buf);

            // Codes -1, -2 and HS_ERROR each report zero weight with an abnormal result; any other
            // code that is not HS_OK produces no callback for that tick.
            if (iReturnCode == -1)
            {
                weightState = "欠载";
                weighResult = "称重异常";
                _scaleWeightCallbackAction(currWeight, weightState, tareWeight, isTare, isZero, weighResult);
                return;
            }
            if (iReturnCode == -2)
            {
                weightState = "过载";
                weighResult = "称重异常";
                _scaleWeightCallbackAction(currWeight, weightState, tareWeight, isTare, isZero, weighResult);
                return;
            }
            if (iReturnCode == HS_ERROR)
            {
                weightState = "失败";
                weighResult = "称重异常";
                _scaleWeightCallbackAction(currWeight, weightState, tareWeight, isTare, isZero, weighResult);
                return;
            }
            if (iReturnCode == HS_OK)
            {
                weightState = "成功";
                weighResult = "称重正常";

                // Bit 0 set means stable, bit 1 set means zero position and bit 2 set means a tare
                // is held; each bit's two checks cover both values, so the success text set above
                // is always replaced. For example, status 0x05 gives stable, non-zero and tare
                // present.
                byte status = buf[0];
                if ((status & 0x01) == 1)
                {
                    weightState = "重量稳定";
                }
                if ((status & 0x01) == 0)
                {
                    weightState = "重量不稳定";
                }
                if ((status & 0x02) == 2)
                {
                    isZero = "零位";
                }
                if ((status & 0x02) == 0)
                {
                    isZero = "非零位";
                }
                if ((status & 0x04) == 4)
                {
                    isTare = "有皮重";
                }
                if ((status & 0x04) == 0)
                {
                    isTare = "无皮重";
                }
                // Each slice is parsed as text, independently of the status bits; a slice that
                // does not parse sets that value to 0.
                decimal.TryParse(Encoding.Default.GetString(buf, 1, 6), out currWeight);
                decimal.TryParse(Encoding.Default.GetString(buf, 9, 15), out tareWeight);
                //获取实时称重
                _scaleWeightCallbackAction(currWeight, weightState, tareWeight, isTare, isZero, weighResult);
            }
        }
        #endregion
        #region 秤体初始化
        public bool InitializeService(Action<decimal, string, decimal, string, string, string> scaleWeightCallbackAction, ref string message)
        {
            try
            {
                // This is stored before the timer is created because a due time of 0 makes the
                // first tick run at once.
                _scaleWeightCallbackAction = scaleWeightCallbackAction;
                //异步监听秤体称重动态参数
                this.ScaleWeightTimer = new System.Threading.Timer(new System.Threading.TimerCallback(TimerThread_ScaleWeightMethod), null, 0, 100);
                // KeepAlive only keeps the timer reachable up to this call; after that, the field
                // on this instance is what holds it.
                GC.KeepAlive(this.ScaleWeightTimer);
                message = "智能秤打开成功";
                return true;
            }
            catch (Exception ex)
            {
                message = "秤体初始化异常：" + ex.Message;
                return false;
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
                // HS_OK alone returns true. Codes 1, 2, 3 and 5 and the listed negative codes,
                // which cover service and communication failures, map to fixed messages. Any other
                // code, including HS_ERROR, gets the generic failure text.
                int iReturnCode = PosAdDllDeclare.send_zero_stdcall();
                if (HS_OK == iReturnCode)
                {
                    message = "归零成功";
                    return true;
                }
                else if (1 == iReturnCode) message = "不和法规，禁止操作";
                else if (2 == iReturnCode) message = "欠载";
                else if (3 == iReturnCode) message = "过载超出去皮范围";
                else if (5 == iReturnCode) message = "数据处理异常";
                else if (-1 == iReturnCode) message = "IDNET_Service与串口通讯异常";
                else if (-2 == iReturnCode) message = "IDNET_Service与数传通讯异常";
                else if (-3 == iReturnCode) message = "IDNET_Service与数传语法、逻辑/无法执行、内部函数错误";
                else if (-8 == iReturnCode) message = "与IDNET_Service连接失败";
                else if (-9 == iReturnCode) message = "与IDNET_Service数据通讯错误";
                else message = "失败";
                return false;
            }
            catch (Exception ex)
            {
                message = "异常:" + ex.Message;
                return false;
            }
        }
        #endregion

        #region 去皮
        /// <summary>
        /// 去皮
        /// </summary>
        public bool SendTare(ref string tare, ref string message)
        {
            try
            {
                // On HS_OK, byte 0 of the 12-byte buffer is skipped and bytes 1 to 11 are returned
                // as text in tare; on failure, tare keeps the caller's value.
                byte[] buf = new byte[12];
                int iReturnCode = PosAdDllDeclare.set_tare_bykey_stdcall(buf);
                if (HS_OK == iReturnCode)
                {
                    tare = Encoding.Default.GetString(buf, 1, buf.Length - 1);
                    message = "去皮成功";
                    return true;
                }
                else if (1 == iReturnCode) message = "不合法规，禁止操作";
                else if (2 == iReturnCode) message = "欠载";
                else if (3 == iReturnCode) message = "过载超出去皮范围";
                else if (5 == iReturnCode) message = "数据处理异常";
                else if (-1 == iReturnCode) message = "IDNET_Service与串口通讯异常";
                else if (-2 == iReturnCode) message = "IDNET_Service与数传通讯异常";
                else if (-3 == iReturnCode) message = "IDNET_Service与数传语法、逻辑/无法执行、内部函数错误";
                else if (-8 == iReturnCode) message = "与IDNET_Service连接失败";
                else if (-9 == iReturnCode) message = "与IDNET_Service数据通讯错误";
                else message = "失败";
                return false;
            }
            catch (Exception ex)
            {
                message = "去皮异常:" + ex.Message;
                return false;
            }
        }
        #endregion

        #region 清除皮重
        /// <summary>
        /// 清除皮重
        /// </summary>
        public bool ClearTare(ref string tare, ref string message)
        {
            try
            {
                byte[] buf = new byte[12];
                // Uses the same 12-byte layout and code-to-message mapping as SendTare; on
                // success, bytes 1 to 11 are returned as text in tare.
                int iReturnCode = PosAdDllDeclare.clear_tare_stdcall(buf);
                if (HS_OK == iReturnCode)
                {
                    tare = Encoding.Default.GetString(buf, 1, buf.Length - 1);
                    message = "成功";
                    return true;
                }
                else if (1 == iReturnCode) message = "不合法规，禁止操作";
                else if (2 == iReturnCode) message = "欠载";
                else if (3 == iReturnCode) message = "过载超出去皮范围";
                else if (5 == iReturnCode) message = "数据处理异常";
                else if (-1 == iReturnCode) message = "IDNET_Service与串口通讯异常";
                else if (-2 == iReturnCode) message = "IDNET_Service与数传通讯异常";
                else if (-3 == iReturnCode) message = "IDNET_Service与数传语法、逻辑/无法执行、内部函数错误";
                else if (-8 == iReturnCode) message = "与IDNET_Service连接失败";
                else if (-9 == iReturnCode) message = "与IDNET_Service数据通讯错误";
                else message = "失败";
                return false;
            }
            catch (Exception ex)
            {
                message = "异常:" + ex.Message;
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
                // If InitializeService was never called, the timer is null and success is
                // reported. The field is not cleared after Dispose, so a second Close calls Change
                // on a disposed timer, which throws ObjectDisposedException and returns false.
                if (ScaleWeightTimer != null)
                {
                    ScaleWeightTimer.Change(System.Threading.Timeout.Infinite, 50); //直接设置为停止用Dispose有问题
                    ScaleWeightTimer.Dispose();
                    // Forces a full collection and waits for pending finalizers before success is
                    // reported, so Close blocks for that time.
                    GC.Collect();
                    GC.WaitForPendingFinalizers();
                }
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

        #region 打印标签
        /// <summary>
        /// 打印
        /// </summary>
        public bool PrintText(string content, int fontSize, ref string message)
        {
            try
            {
                // A null content throws here and is reported through the catch as a print
                // exception; only HS_OK counts as printed, and other codes are not told apart.
                char[] chars = content.ToCharArray();
                int iReturnCode = PosAdDllDeclare.PrintText_stdcall(chars, fontSize);
                bool result = HS_OK == iReturnCode;
                message = result ? "打印成功" : "打印失败";
                return result;
            }
            catch (Exception ex)
            {
                message = "打印异常:" + ex.Message;
                return false;
            }
        }
        /// <summary>
        ///  打印
        /// </summary>
        /// <param name="content">内容</param>
        /// <param name="fontSize">字体大小</param>
        /// <param name="paperWidth">打印纸张宽度</param>
        /// <param name="message">返回消息</param>
        /// <returns>成功返回true</returns>
        public bool PrintTextByPaperWidth(string content, int fontSize, int paperWidth, ref string message)
        {
            try
            {
                char[] chars = content.ToCharArray();
                // paperWidth is passed through unchanged together with the font size; any code
                // other than HS_OK becomes the same print-failure message.
                int iReturnCode = PosAdDllDeclare.PrintTextByPaperWidth_stdcall(chars, fontSize, paperWidth);
                bool result = HS_OK == iReturnCode;
                message = result ? "打印成功" : "打印失败";
                return result;
            }
            catch (Exception ex)
            {
                message = "打印异常:" + ex.Message;
                return false;
            }
        }

        /// <summary>
        /// 设置打印的X坐标偏移的量,正数左移，负数右移
        /// </summary>
        public int SetPrintOffset(int offset)
        {
            // Unlike the other wrappers, this has no try/catch and returns the raw library code,
            // so exceptions reach the caller and the caller must judge success from the code.
            int iReturnCode = PosAdDllDeclare.SetPrintOffset_stdcall(offset);
            return iReturnCode;
        }

        /// <summary>
        /// 开始打印
        /// </summary>
        /// <param name="printType">1：打印标签</param>
        /// <param name="message">返回消息</param>
        /// <returns>成功返回true</returns>
        public bool BeginPrint(int printType, ref string message)
        {
            try
            {
                // Only HS_OK counts as started; every other code gives one failure message.
                int iReturnCode = PosAdDllDeclare.BeginPrint_stdcall(printType);
                bool result = HS_OK == iReturnCode;
                message = result ? "开始打印" : "开始打印失败";
                return result;
            }
            catch (Exception ex)
            {
                message = "开始打印异常:" + ex.Message;
                return false;
            }
        }

        /// <summary>
        /// 切纸
        /// </summary>
        /// <param name="printType">1：打印标签</param>
        /// <param name="message">返回消息</param>
        /// <returns>成功返回true</returns>
        public bool CutPaper(int printType, ref string message)
        {
            try
            {
                // Only HS_OK counts as a completed cut; printType is passed through unchanged.
                int iReturnCode = PosAdDllDeclare.CutPaper_stdcall(printType);
                bool result = HS_OK == iReturnCode;
                message = result ? "切纸成功" : "切纸失败";
                return result;
            }
            catch (Exception ex)
            {
                message = "切纸异常:" + ex.Message;
                return false;
            }
        }

        #endregion

        #region 钱箱
        /// <summary>
        /// 打开钱箱
        /// </summary>
        /// <param name="message">返回消息</param>
        /// <returns>成功返回true</returns>
        public bool OpenCashDrawerEx(ref string message)
        {
            try
            {
                // Only HS_OK counts as opened; every other code gives the same failure message.
                int iReturnCode = PosAdDllDeclare.OpenCashDrawerEx_stdcall();
                bool result = HS_OK == iReturnCode ;
                message = result ? "打开钱箱成功" : "打开钱箱失败";
                return result;
            }
            catch (Exception ex)
            {
                message = "打开钱箱异常:" + ex.Message;
                return false;
            }
        }
        #endregion
    }
}

using System.Runtime.InteropServices;

namespace RennoFen.Retail.EScale.MettlerToledo
{
    /// <summary>
    /// 梅特勒托利多智能秤接口 PosAdDll.dll 声明
    /// </summary>
    public class PosAdDllDeclare
    {
        #region 称重
        /// <summary>
        /// 读取称重数据
        /// </summary>
        [DllImport("PosAdDll.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int read_standard_stdcall(byte[] buf);

        /// <summary>
        /// 归零
        /// </summary>
        [DllImport("PosAdDll.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int send_zero_stdcall();

        /// <summary>
        /// 去皮
        /// </summary>
        [DllImport("PosAdDll.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int set_tare_bykey_stdcall(byte[] buf);

        /// <summary>
        /// 清除皮重
        /// </summary>
        [DllImport("PosAdDll.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int clear_tare_stdcall(byte[] buf);
        #endregion

        #region 打印标签
        /// <summary>
        /// 打印
        /// </summary>
        [DllImport("PosAdDll.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int PrintText_stdcall(char[] text, int fontSize);

        /// <summary>
        /// 按纸张宽度打印
        /// </summary>
        [DllImport("PosAdDll.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int PrintTextByPaperWidth_stdcall(char[] text, int fontSize, int paperWidth);

        /// <summary>
        /// 设置打印的X坐标偏移的量
        /// </summary>
        [DllImport("PosAdDll.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int SetPrintOffset_stdcall(int offset);

        /// <summary>
        /// 开始打印
        /// </summary>
        [DllImport("PosAdDll.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int BeginPrint_stdcall(int printType);

        /// <summary>
        /// 切纸
        /// </summary>
        [DllImport("PosAdDll.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int CutPaper_stdcall(int printType);
        #endregion

        #region 钱箱
        /// <summary>
        /// 打开钱箱
        /// </summary>
        [DllImport("PosAdDll.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int OpenCashDrawerEx_stdcall();
        #endregion
    }
}

using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

namespace EVMETOR.Food.Tools.CardReader
{
    /// <summary>
    /// SLE4428系列读卡器型号是MWIC-102
    /// </summary>
    public class CardReader_SLE4428 : ICardReader
    {
        #region MWIC_32文档里的Dll方法


        /// <summary>
        /// 初始化
        ///  int ic_init (short port, long baud )
        ///  功能：初始化串口设备，必须首先调用此函数，初始化成功后才能调用后面的函数，否则将会重复打开串口。
        ///        port:串口端口 001  COM1
        ///                      002  COM2 
        ///              baud:1200，2400，4800，9600，19200，38400，115000
        /// 返回:>0 成功
        ///     其他 失败          
        /// </summary>
        /// <param name="port"></param>
        /// <param name="baud"></param>
        /// <returns></returns>
        [DllImport("Libraries\\Mwic_32.dll", CharSet = CharSet.Auto, SetLastError = true, CallingConvention = CallingConvention.StdCall)]
        public static extern int ic_init(Int16 port, int baud);

        /// <summary>
        /// 发出声音：当读写卡之后就会以该函数发出声音表示读写操作完成。
        /// 参数简要说明：
        /// short dv_beep(int icdev, unsigned char time )
        /// 功能：使设备发声指定的时间，time单位为10毫秒。
        /// 返回：=0，成功
        ///      其他，失败           
        /// </summary>
        /// <param name="icdev"></param>
        /// <param name="time"></param>
        /// <returns></returns>
        [DllImport("Libraries\\Mwic_32.dll", CharSet = CharSet.Auto, SetLastError = true, CallingConvention = CallingConvention.StdCall)]
        public static extern Int16 dv_beep(int icdev, Int16 time);

        /// <summary>
        /// 读取设备版本：当ic_init执行成功后可以调用此函数读取设备的版本号
        /// short srd_ver(int icdev, int en, char *ver)
        /// icdev:设备符
        /// en:版本信息未知，写18，
        /// ver:返回的版本信息
        /// 返回：=0，成功：
        /// 其他，失败            
        /// </summary>
        /// <param name="icdev"></param>
        /// <param name="len"></param>
        /// <param name="ver"></param>
        /// <returns></returns>
        [DllImport("Libraries\\Mwic_32.dll", CharSet = CharSet.Auto, SetLastError = true, CallingConvention = CallingConvention.StdCall)]
        public static extern Int16 srd_ver(int icdev, int len, byte[] ver);

        /// <summary>
        /// 关闭读卡器端口
        /// short ic_exit (int icdev)
        /// icdev:设备符，由ic_init返回的值
        /// 返回:= 0 成功
        ///     其他  失败
        /// </summary>
        /// <param name="icdev"></param>
        /// <returns></returns>
        [DllImport("Libraries\\Mwic_32.dll", CharSet = CharSet.Auto, SetLastError = true, CallingConvention = CallingConvention.StdCall)]
        public static extern Int16 ic_exit(int icdev);

        /// <summary>
        /// 复位
        /// short chk_4428(int icdev)
        ///功能：复位SLE4428卡
        //   IC卡接口设备上电后，首先用此函数复位试图激活卡片。 上述操作也可作为检查
        //IC卡是否是SLE4428卡的一种简单的方法。
        //icdev:设备符由ic_init返回的值reset
        //功能:复位卡
        //返回:= 0 成功
        //        其他  失败
        /// </summary>
        /// <param name="icdev"></param>
        /// <returns></returns>
        [DllImport("Libraries\\Mwic_32.dll", CharSet = CharSet.Auto, SetLastError = true, CallingConvention = CallingConvention.StdCall)]
        public static extern Int16 chk_4428(int icdev);

        /// <summary>
        /// 检查密码次数:可以用此函数读取剩余修改密码次数。
        ///短 rsct_4428 (int icdev,unsigned char *counter);
        ///icdev:设备符由ic_init返回的值
        ///CHAR:返回的次数计数，最大值是3。只有在验证密码成功后计数值才被复位到3 其他:失败
        /// </summary>
        /// <param name="icdev"></param>
        /// <param name="counter"></param>
        /// <returns></returns>
        [DllImport("Libraries\\Mwic_32.dll", CharSet = CharSet.Auto, SetLastError = true, CallingConvention = CallingConvention.StdCall)]
        public static extern Int16 rsct_4428(int icdev, ref byte counter);

        /// <summary>
        /// 转换  
        /// short Asc_Hex(char *Asc,char *Hex,int len)
        /// 功能:将ASCII转换为十六进制
        /// 参数:
        /// Asc:ASCII字符串
        /// Hex:Hex格式字符串
        /// len:转换长度
        /// 返回:=0 成功
        ///       其他 失败         
        /// </summary>
        /// <param name="asc"></param>
        /// <param name="hex"></param>
        /// <param name="length"></param>
        /// <returns></returns>
        [DllImport("Libraries\\Mwic_32.dll", CharSet = CharSet.Auto, SetLastError = true, CallingConvention = CallingConvention.StdCall)]
        public static extern Int16 asc_hex(byte[] asc, byte[] hex, int length);

        /// <summary>
        /// 参数简要说明:
        /// hex:Hex格式字符串
        /// asc:ASCII字符串
        /// len:转换长度
        /// typedef unsigned char UCHAR;
        /// typedef short __stdcall hex_asc(UCHAR *hex,UCHAR *asc,int len);
        /// </summary>
        /// <param name="hex"></param>
        /// <param name="asc"></param>
        /// <param name="length"></param>
        /// <returns></returns>
        [DllImport("Libraries\\Mwic_32.dll", ExactSpelling = true, CharSet = CharSet.Auto, SetLastError = true, CallingConvention = CallingConvention.StdCall)]
        public static extern Int16 hex_asc(byte[] hex, byte[] asc, int length);

        /// <summary>
        /// 密码检查:SLE4428卡的密码是二进制0-255的任意值。用此函数检查密码，密码可用rsct_4428函数读取出
        /// 剩余的次数，该次数大于0，卡可继续修改密码，如果剩余次数是0，卡片的密码已被锁死，此后对卡
        /// 的任何操作都将被认为是非法操作。(处理SLE4428卡不会给用户带来影响，只是作为读写操作
        /// 的一种必要条件，入果密码不正确，将不能进行任何读、写操作。
        /// short csc_4428 (int icdev,unsigned char len, unsigned char *p_string);
        /// icdev:设备符,由ic_init返回的值
        /// len:密码长度，为3 
        /// p_string:待检查密码，每个字节是一位密码
        /// 返回:= 0 成功
        ///       其他 失败
        /// </summary>
        /// <param name="icdev"></param>
        /// <param name="len"></param>
        /// <param name="p_string"></param>
        /// <returns></returns>
        [DllImport("Libraries\\Mwic_32.dll", CharSet = CharSet.Auto, SetLastError = true, CallingConvention = CallingConvention.StdCall)]
        public static extern Int16 csc_4428(int icdev, Int16 len, byte[] p_string);

        /// <summary>
        /// 修改密码:该密码是二进制0-255的任意值，修改该密码必须保证单前有效密码少于3次。
        /// 文档下参数不对:
        /// 错误: short wsc_4442 (int icdev, unsigned char len, unsigned char *p_string);
        /// 正确：short wsc_4428 (int icdev, unsigned short len, unsigned char *p_string);
        /// icdev:设备符,由ic_init返回的值
        /// len:修改密码的长度:3
        /// p_string:新密码字符串 //新密码
        /// 返回: =0 成功;，其他 失败
        /// </summary>
        /// <param name="icdev"></param>
        /// <param name="len"></param>
        /// <param name="p_string"></param>
        /// <returns></returns>
        [DllImport("Libraries\\Mwic_32.dll", CharSet = CharSet.Auto, SetLastError = true, CallingConvention = CallingConvention.StdCall)]
        public static extern Int16 wsc_4428(int icdev, Int16 len, byte[] p_string);

        /// <summary>
        ///读取密码:授权密码的长度是3个字节，可用此函数读取。
        /// short rsc_4428 (int icdev,unsigned char len, unsigned char *p_string);
        /// icdev:设备符,由ic_init返回的值
        ///长度是3
        ///返回的密码
        /// </summary>
        /// <param name="icdev"></param>
        /// <param name="len"></param>
        /// <param name="p_string"></param>
        /// <returns></returns>
        [DllImport("Libraries\\Mwic_32.dll", CharSet = CharSet.Auto, SetLastError = true, CallingConvention = CallingConvention.StdCall)]
        public static extern Int16 rsc_4428(int icdev, Int16 len, byte[] p_string);

        /// <summary>
        /// 读取卡数据:卡的卡片存储容量是1024个字节，数据读取的范围是0-1023，如果offset加上
        /// len超出卡的存储范围，此函数将失败。该函数的前提是密码已验证正确。
        /// offset:数据起始位置，是0-1023的整数
        /// len:读取数据的长度
        /// r_string:返回数据的指针
        /// a.字节 短 srd_4428 (int icdev,unsigned char offset, unsigned char len,unsigned
        /// char*r_string);
        /// b.数组 short srd_4428 (int icdev,unsigned char offset, unsigned char len,unsigned
        /// char*r_string);
        /// 返回: =0 成功
        ///       其他 失败        
        /// </summary>
        /// <param name="icdev"></param>
        /// <param name="offset"></param>
        /// <param name="len"></param>
        /// <param name="r_string"></param>
        /// <returns></returns>
        [DllImport("Libraries\\Mwic_32.dll", CharSet = CharSet.Auto, SetLastError = true, CallingConvention = CallingConvention.StdCall)]
        public static extern Int16 srd_4428(int icdev,
                                                int offset,
                                                int len,   // portions of len and offset is different between (4428/4442)
                                                byte[] r_string);

        /// <summary>
        /// 写卡数据:写数据之前首先验证密码，如果密码未验证，此函数将失败。
        /// 参数简要说明:
        /// icdev:设备符，由ic_init返回的值
        /// offset:写数据起始位置，那么：0-1023范围内合法值（参见COS说明），数据起始位置，是0-1023的整数
        /// len：数据长度，那么：数据起始位置>1023，1-（1024--数据起始位置）范围内
        /// w_string:数据缓冲区
        /// 返回;=0 成功
        ///        其他  失败
        /// 以0enth格式写数据，从中间开始写,rret的意义如下:其中n为0bot开始的字符个数
        /// for (i=";i<=63;i++) begin 写入区域结构为1K，每扇区为64Byte,offset 为64*n+rret, 但不要超过64*(n+1) end
        /// np7lel1   rret=32:
        /// for (i=32;i<=63;i++) begin 写入区域结构为1K，每扇区为64Byte,offset 为64*n+rret, 但不要超过64*(n+1) end
        /// espa ft   rret=∫8]:
        /// for (i=48;i<≃327i++) begin 写入区域结构为ilX，每扇区为6dbyte,offset 为64*n+rret, 但不要超过64*(n+1) end
        /// IS0CSS    rret=16:
        /// for (i=16;i<=79;i++) begin 写入区域结构为IlA，每扇区为64byte,offset 为64*n+rret, 但不要超过64*(n+1) end
        /// </summary>
        /// <param name="icdev"></param>
        /// <param name="offset"></param>
        /// <param name="len"></param>
        /// <param name="w_string"></param>
        /// <returns></returns>       
        [DllImport("Libraries\\Mwic_32.dll", CharSet = CharSet.Auto, SetLastError = true, CallingConvention = CallingConvention.StdCall)]
        public static extern Int16 swr_4428(int icdev,
                                                int offset,
                                                int len,
                                                byte[] w_string);

        #endregion

        private int icdev = 0;

        /// <summary>接触无触点的IC卡</summary>
        /// <returns>是否成功</returns>
        [DllImport("Mwic_32.dll", CharSet = CharSet.Auto, SetLastError = true, CallingConvention = CallingConvention.StdCall)]
        public static extern Int16 turn_off(int icdev);

        /// <summary>
        /// 插卡 turn_on (50);//插卡
        /// </summary>
        /// <param name="icdev"></param>
        /// <returns></returns>
        [DllImport("Mwic_32.dll", CharSet = CharSet.Auto, SetLastError = true, CallingConvention = CallingConvention.StdCall)]
        public static extern Int16 turn_on(int icdev);

        public Action<string> DebugRefreshUI { get; set; }

        public const int MAX_AVALIABLE_DATA_SIZE = 1024;   //4428最大块数为(128×128)  MWIC-102  size=1024  另一个IC卡的读卡器为4×128=512

        public string TypeName { get { return "SLE4428"; } }

        public string DllName { get { return "Libraries\\Mwic_32.dll"; } }


        public bool IsConnected
        {
            get { return icdev > 0; }
        }

        /// <summary>连接IC卡读卡器</summary>
        /// <param name="port">端口号，100表示USB</param>
        /// <param name="baud">串口波特率</param>
        /// <returns>是否成功</returns>
        public bool Connect(Int16 port, int baud)
        {
            if (port == 100) { port = 0; }  //USB端口表示为forIcUserApi=0，即由驱动自动实现选用USB通信

            icdev = ic_init(port, baud);
            if(!(icdev > 0)) return false;  // > 0 才表示有效

            var str = new byte[20];
            var result = srd_ver(icdev, 18, str);
            if (result != 0) { ic_exit(icdev); icdev = 0; return false; }

            return IsConnected;
        }

        /// <summary>读取卡片内的存储数据</summary>
        /// <param name="sector">扇区号</param>
        /// <param name="block">块号</param>
        /// <param name="password">验证密码</param>
        /// <param name="errMsg">返回错误信息</param>
        /// <returns>存储的内容</returns>
        public string ReadData(int sector, int block, string password, ref string errMsg)
        {
            //校验密码是否正确
            var checkResult = CheckPassword(password, ref errMsg);
            if (!checkResult) { return this.Debug(string.Empty, "ReadData " + errMsg); }  //校验无效

            var data = new byte[MAX_AVALIABLE_DATA_SIZE];
            var result = srd_4428(icdev, 0, MAX_AVALIABLE_DATA_SIZE, data);
            if (result != 0)
            {
                errMsg = "读数据错误!";
                return this.Debug(string.Empty, "ReadData " + errMsg);
            }
            var text = System.Text.Encoding.Default.GetString(data);
            //尾部的空白不是所需要的数据
            text = text.TrimEnd();

            //空数据不是内容
            if (text.Equals(_defaultData))
            {
                errMsg = "卡此为空卡!";
                return this.Debug(string.Empty, "ReadData " + errMsg);
            }

            return this.Debug(text, "ReadData 读卡完成:" + text);
        }

        /// <summary>向卡片中写数据</summary>
        /// <param name="sector">扇区号</param>
        /// <param name="block">块号</param>
        /// <param name="password">验证密码</param>
        /// <param name="text">要写的内容</param>
        /// <param name="errMsg">返回错误信息</param>
        /// <returns>是否成功</returns>
        public bool WriteData(int sector, int block, string password, string text, ref string errMsg)
        {
            //校验密码是否正确
            var checkResult = CheckPassword(password, ref errMsg);
            if (!checkResult) { return this.Debug(false, "WriteData " + errMsg); }  //校验无效

            //密码是正确的
            //写数据
            var textData = System.Text.Encoding.Default.GetBytes(text);
            if (textData.Length > MAX_AVALIABLE_DATA_SIZE)
            {
                errMsg = string.Format("写入数据超长,最大可写入{0}字节的数据!", MAX_AVALIABLE_DATA_SIZE);
                return this.Debug(false, "WriteData " + errMsg);
            }

            //补充为最大字节的数据，空余部分由0x20填充
            var appendDatas = System.Text.Encoding.Default.GetBytes(" ");
            if (textData.Length < MAX_AVALIABLE_DATA_SIZE)
            {
                int appendCount = MAX_AVALIABLE_DATA_SIZE - textData.Length;
                for (int i = 0; i < appendCount; i++)
                {
                    textData = textData.Concat(appendDatas).ToArray();
                }
            }

            var result = swr_4428(icdev, 0, //写满整张卡的1024字节,与读卡一样从0开始
                                       textData.Length,  //4428 的 127×128 个数据是有效的
                                       textData);
            if (result != 0)
            {
                errMsg = "写数据错误!";
                return this.Debug(false, "WriteData " + errMsg);
            }

            errMsg = string.Empty;
            return this.Debug(true, "WriteData 写卡完成:" + text);
        }

        /// <summary>
        /// 更改密码
        /// </summary>
        /// <param name="sector">扇区号</param>
        /// <param name="oldPwd">旧密码</param>
        /// <param name="newPwdA">新密码A</param>
        /// <param name="newPwdB">新密码B</param>
        /// <param name="errMsg">错误信息</param>
        /// <returns>是否成功</returns>
        public bool ChangePassword(int sector, string oldPwd, string newPwdA, string newPwdB, ref string errMsg)
        {
            //校验密码是否正确
            var checkResult = CheckPassword(oldPwd, ref errMsg);
            if (!checkResult)  //校验无效
            {
                if (string.IsNullOrWhiteSpace(errMsg))
                {
                    errMsg = "密码校验失败!";
                }
                return this.Debug(checkResult, "ChangePassword " + errMsg);
            }

            //密码是正确的
            //修改为新密码
            var pwdAs = System.Text.Encoding.ASCII.GetBytes(newPwdA);
            var tar_pwds = new byte[3];
            var result = pwdAs.Length < tar_pwds.Length * 2 ? (Int16)1 : asc_hex(pwdAs, tar_pwds, tar_pwds.Length);
            if (result == 0) { result = wsc_4428(icdev, 2, tar_pwds); }  //新密码转换失败时不写
            if (result != 0)
            {
                errMsg = "更改密码错误！";
                return this.Debug(false, "ChangePassword " + errMsg);
            }

            //当你的4428不在读头区时，写将会返回失败
            turn_off(icdev);
            System.Threading.Thread.Sleep(25);
            turn_on(icdev);//再次插入使卡的一些状态能够变更为原始状态

            errMsg = string.Empty;
            return this.Debug(true, "ChangePassword 修改密码完成");
        }

        /// <summary>扬声器发音</summary>
        /// <param name="msec">发音时间，0-255，单位10ms</param>
        public void Beep(int msec)
        {
            if (msec < 0) { msec = 10; }
            if (msec > 255) { msec = 255; }
            dv_beep(icdev, (Int16)msec);
        }

        #region 私有辅助方法
        /// <summary>检查密码</summary>
        /// <param name="pwd">密码</param>
        /// <param name="errMsg">返回的错误信息</param>
        /// <returns>密码是否正确</returns>
        private bool CheckPassword(string pwd, ref string errMsg)
        {
            if (string.IsNullOrWhiteSpace(pwd)) //应该由外部检查
            {
                errMsg = "没有获取到总部IC卡密码或总部没有设置此参数!";
                return false;
            }


            //读卡密码长度是3个字节
            //直接将字符装换为ASCII，以该ASCII作为操作密码 注意 passwd为字符串 3个字母的字节对应的码作为密码的值
            var result = chk_4428(icdev);
            if (result != 0)
            {
                errMsg = string.Format("插入的卡类型不是:{0}。请到工具设置中设置正确的读卡器参数并退出程序重试！", TypeName);
                return false;
            }

            //重试次数判断
            byte counter = 0;
            result = rsct_4428(icdev, ref counter);   //卡片能输错密码的次数不超过3次  
            if (result != 0)
            {
                errMsg = "读错误计数失败!";
                return false;
            }
            if (counter == 0)
            {
                errMsg = "卡片已被锁死,不能继续操作!"; //3次密码错误后 卡被锁死 此后对卡的任何操作都被认为是非法的
                return false;
            }
            //读写::
            //                开卡将产生两个密码
            //                	读取密码:     FFFFFF
            //         写：         写入密码:     FFFFFF
            byte[] b = System.Text.Encoding.ASCII.GetBytes(pwd);
            byte[] tmp_pw = new byte[3];


            result = asc_hex(b, tmp_pw, tmp_pw.Length);   //将字符转换为ASCII码

            //对卡进行执行授权操作
            result = csc_4428(icdev, 2, tmp_pw);   //3个字符 tmp_pw必须是ASCII码，否则密码检查失败

            if (result != 0)
            {
                errMsg = "验证密码错误!";
                return false;
            }

            errMsg = string.Empty;
            return true;
        }

        #endregion

        #region 填写本系统卡标识
        public bool WriteEvmetor(ref string errMsg, bool isEvmetor = true)
        {
            errMsg = "";
            return true;
        }
        #endregion

        #region 卡是否合法
        public bool VildCard(ref string errMsg)
        {
            errMsg = "";
            return true;
        }

        #endregion

        private readonly String _defaultData = ((char)0xF8F5).ToString().PadRight(MAX_AVALIABLE_DATA_SIZE, (char)0xF8F5);
    }
}

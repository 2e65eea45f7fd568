/*
 * Gathers fixed settings as constants on AllStructs: file extensions, server image paths, frame
 * header and field sizes, network timeouts, ports, multicast groups, retry counts and size limits.
 * A protocol selector shared by the whole process sits beside them. The namespace below adds
 * ViewModelBase, a base class whose NotifyPropertyChange tells WPF bindings that a named property
 * has changed.
 */
using System.Windows.Threading;
using System.Windows;
using System;
using System.Windows.Controls;
using System.Windows.Resources;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using Newtonsoft.Json;
using System.ComponentModel;
using System.Linq.Expressions;
using Microsoft.Win32;
using Microsoft.Win32.SafeHandles;
using System.Windows.Forms;
using ManagerCenter.Cls;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;
using System.Web;
using ICSharpCode.SharpZipLib.Zip;
using ICSharpCode.SharpZipLib.Zip.Compression.Streams;
using Tftp.Net;

/// <summary>
/// 常量
/// </summary>
public class AllStructs
{
    /// <summary>
    /// Extensions are stored without a leading dot, for example "xlsx" rather than ".xlsx".
    /// </summary>
    public class FileType
    {
        public const string Project = "quo";
        public const string Excel = "xlsx";
        public const string ExcelOld = "xls";
        public const string PDF = "pdf";
    }

    /// <summary>
    /// 文件上传，新的路径 2016/07/12
    /// </summary>
    private const string PUB_TALKPIC_PATH = @"/images/talkimg/";
    private const string PUB_INFOPIC_PATH = @"/images/info/";
    private const string PUB_DIGITAL_IMGPATH = @"/general/digital/images/upload/";
    private const string PUB_PIC_WEB = @"/images/community.gif";
    private const string PUB_DEFAULT_LANG = @"zh_CN";
    private const string PUB_DEFAULT_DIGITAL_ID = @"6300010101";
    private const string PUB_DEFAULT_DIGITAL_MAC = "00-24-7E-0B-E7-E0";
    /// <summary>
    /// 15552000000 is 180 days in milliseconds (180 × 86,400,000); it is past the int range, so it
    /// must be a long.
    /// </summary>
    private const long PUB_MAX_STORAGE_TIME = 15552000000;//暂定时间6个月

    private const int PUB_PING_PORT = 7005;//网络探测，设备映射端口


    private const string PUB_UPDATE_LAST_NAME = @"img";//文件后缀




    //报文长度
    private const int PUB_TCP_HEAD_SIZE = 42;
    private const int PUB_ADDRESS_SIZE = 6;
    private const int PUB_ADDRESS_SIZE_E3000 = 6;
    private const int PUB_ADDRESS_SIZE_C5 = 5;
    private const int PUB_TCP_HEAD_SIZE_E3000 = 18;
    private const int PUB_TCP_HEAD_SIZE_C5 = 5;
    private const int PUB_MAX_RECV_LEN = 65536;//接收的数据流最大长度，容纳32K(32768)输入流，信号的放大
    private const int PUB_MAX_RECV_LEN_TRUE = 1048576;//真正允许的接收的数据流最大长度，1M(1048576)的输入流
    /// <summary>
    /// The send limit is half of the 65536 receive buffer above and 1/32 of the 1048576 true
    /// receive limit.
    /// </summary>
    private const int PUB_MAX_UDPSEND_LEN = 32768;//发送的数据流最大长度，32K(32768)
    private const int PUB_FUNCTIONTYPE_SIZE = 1;          //2012-10-25 功能代码占居1字节
    private const int PUB_OPERATIONTYPE_SIZE = 1;         //2012-10-25 操作代码占居1字节
    private const int PUB_MULPACKFLAG_SIZE = 1;           //2012-10-25 多包发送标志位占居1字节
    private const int PUB_MULPACKNO_SIZE = 1;             //2012-10-25 多包发送包序号占居1字节
    private const int PUB_COMMENTLEN_SIZE = 2;
    private const int PUB_RESPONSETYPE_SIZE = 1;

    //网络超时
    private const int PUB_TCP_SOTIMEOUT_FILE = 10000;
    private const int PUB_TCP_SOTIMEOUT = 3000;
    private const int PUB_TCP_CONNECTTIMEOUT = 1000;



    //通讯端口
    private const int PUB_TCP_LISTENPORT = 7000;
    private const int PUB_TCP_ONVIFPORT = 7070;
    private const int PUB_TCP_SENDPORT = 7777;
    private const int PUB_TCP_PORT_IPGATEWAY = 7006;

    private const string PUB_MUTI_IP = "239.0.0.1";     //主机客户端升级用的多播地址，不要修改为239.255.255.250
    private const int PUB_MUTI_PORT = 3333;
    private const string PUB_MUTIPIC_IP = "237.0.0.1";
    private const int PUB_MUTIPIC_PORT = 4444;
    private const string PUB_MUTI_IP_PC = "239.0.0.2";
    private const int PUB_MUTI_PORT_PC = 3339;
    private const string PUB_YANGTZE_TMP_IP = "10.0.1.254";   //查询长江协议的临时IP地址
    private const int PUB_MUTI_COUNT = 3;               //没有收到判断时间内应答 试探次数 5->3
    private const int PUB_RESEND_COUNT = 3;             //设备应答比较重复次数
    private const int PUB_RESEND_DELAY = 2000;          //多少毫秒重发一次

    //服务器ID宏定义
    private const string PUB_SERVER_ID = "0201000000";
    //专辑每页数量宏定义
    private const int PUB_PAGESIZE = 10;
    //专辑加载功能语音 数量宏定义
    private const int PUB_DIG_SHOW_COUNT = 1;
    //专辑分类网查询数量
    private const int PUB_DIGITAL_TYPE_MAX = 9;
    //功能语音每次刷新最大次数
    private const int PUB_DIGITAL_MAX_FEE = 10000;

    private const string PUB_LOCAL_IP = "127.0.0.1";
    //闲置超时时间
    private const long PUB_LEISURE_TIME = 500;

    //缺省服务器编码
    private const string PUB_E_SERVER_ID = "7000010000";

    //单次寄存器写个数
    private const int PUB_EACH_REG_COUNT = 4;

    //数字信息广播添加文件的大小设置，防止超大文件撑爆空间
    private const Int64 PUB_PIC_MAX = 2000000L;
    private const Int64 PUB_PIC_MIN = 64L;


    private const Int64 PUB_SEARCHNET_MAXWAIT = 3000L;//搜索等待时间
    private const int PUB_SEARCHNET_READCOUNT = 16;//单个网段等待16次
    private const int PUB_UNIT_MAX = 999;//模糊查询区码条数上限
    private const int PUB_PC_RANG = 32;//组播广播，范围32个字符长度

    private const int PUB_IPC_MAX = 100;//隧道提供IPC的最大个数
    private const int PUB_DIGITAL_MAXCOUNT = 500;//一次遍历数字信息的数量
    private const int PUB_HKWS_SERVER_PORT1 = 7660;
    private const int PUB_HKWS_SERVER_PORT2 = 7554;
    private const int PUB_HKWS_SERVER_PORT3 = 8554;
    private const int PUB_SMS_COUNT = 2;//企业分机短信轮发次数
    private const bool PUB_THD_ENABLE = true;//启用线程方式

    private const bool PUB_VERSION_HSB01 = false;//协议文件版本，当前协议是否改变
    /// <summary>
    /// The only field here that is neither const nor static: each AllStructs instance holds its own
    /// copy, and it can be changed at run time.
    /// </summary>
    private int PUB_UDP_LISTENPORT = 8600;//主机客户端侦听端口

    /// <summary>
    /// readonly fixes only the array reference; its codes can still be overwritten in place, and
    /// the change is shared by every instance because the array is static.
    /// </summary>
    private static readonly string[] PUB_DIGITAL_DEFAULTTYPE = new string[] {
            "0301","0302","0303","0304","0305","0306",
            "0201","0202","0203","0204","0205","0206","0207","0208",
            "020201","020202","020203","020204",
            };

    /// <summary>
    /// 协议发送类型0新1旧。
    /// </summary>
    public class SystemConfigPara
    {
        /// <summary>
        /// A mutable static rather than a const, so one assignment switches the protocol for all
        /// code in the process that reads it; it starts at 1.
        /// </summary>
        public static int PUB_NOW_PROTOCOL = 1;
    }
}

namespace WPFDevelopers.BasicControls
{
    /// <summary>
    /// Derived view models call NotifyPropertyChange from their property setters so that bound WPF
    /// controls read the new value.
    /// </summary>
    public class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public void NotifyPropertyChange(string propertyName)
        {
            // PropertyChanged is null while no handler is attached, so the check avoids a
            // NullReferenceException. For example, NotifyPropertyChange("Name") makes each binding
            // on Name refresh.
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}

/*
 * Defines the update state values and two device records. DEVICE_INFO tracks one device through an
 * update: its state, success flag, progress and retry count. DEVICE_BASE_INFO holds the fields
 * read back from a device search. Both override ToString to give a one-line log of their fields,
 * and Common's result printers read dest_ip and, for DEVICE_INFO, result.
 */
using System;
using System.Net.Sockets;

namespace VS802_Update.Cls
{
	//设备状态
	public enum DEVICE_STATE
	{
		STA_IDEL,			// 空闲
		STA_UPDATING,		// 升级中
		STA_FINISHED		// 完成
	}

	//设备信息
	public class DEVICE_INFO
	{	
		public byte[] cid = new byte[4];
		public string version;
		public string dev_model;
		public string sec_code;
		public ushort local_port;
		public byte[] dest_addr = new byte[6];
		public string dest_ip;
		/// <summary>
		/// A new record starts idle with result false, so Common lists it as updated only after
		/// result is set to true.
		/// </summary>
		public DEVICE_STATE stat = DEVICE_STATE.STA_IDEL;
		public bool result = false;

		public int progress = 0;
		public int try_count = 0;

        public string software_version;
        public string protocol = "V0.0";

		public override string ToString()
		{
			String s=String.Empty;
			// The four cid bytes print as uppercase hex with no separators, so {0x01, 0x2A, 0x00,
			// 0xFF} gives "012A00FF".
			s += String.Format("cid={0}{1}{2}{3}; ", cid[0].ToString("X2"), cid[1].ToString("X2"), cid[2].ToString("X2"), cid[3].ToString("X2"));
			s += String.Format("version={0}; ", version);
			s += String.Format("dev_model={0}; ", dev_model);
			s += String.Format("sec_code={0}; ", sec_code);
			s += String.Format("local_port={0}; ", local_port);
			// dest_addr bytes use decimal "D2" with no separators, so field widths vary: 5 prints
			// as "05" but 200 prints as "200".
			s += String.Format("dest_addr={0}{1}{2}{3}{4}{5}; ", dest_addr[0].ToString("D2"), dest_addr[1].ToString("D2"), dest_addr[2].ToString("D2"), dest_addr[3].ToString("D2"), dest_addr[4].ToString("D2"), dest_addr[5].ToString("D2"));
			s += String.Format("dest_ip={0}; ", dest_ip);
			s += String.Format("stat={0}; ", stat);
			s += String.Format("result={0}; ", result);
			s += String.Format("progress={0}; ", progress);
			s += String.Format("try_count={0}; ", try_count);
			return s;
		}
	}
	//搜索返回设备信息
	public class DEVICE_BASE_INFO
	{
		public byte[] dest_addr = new byte[6];
		public string dev_model;			
		public string sec_code;
		public string dest_ip;
		public string software_version;
		public string hardware_version;
		public string mcu_version;
		public string mac;
		public string note;
		public string comments;
		public string android_version;
        public string protocol;
        public int search_version;	//225 版本--版本协议简化了，这里角Android_version当成了searchVersion

		public override string ToString()
		{
			// Here dest_addr prints as space-separated uppercase hex, unlike the decimal form in
			// DEVICE_INFO.
			String s=String.Format("dest_addr={0} {1} {2} {3} {4} {5},dest_ip={6},mac={7},software_version={8},hardware_version={9},search_version={10}", dest_addr[0].ToString("X2"), dest_addr[1].ToString("X2"), dest_addr[2].ToString("X2"), dest_addr[3].ToString("X2"), dest_addr[4].ToString("X2"), dest_addr[5].ToString("X2"), dest_ip, mac, software_version, hardware_version, android_version);
			return s;
		}
	}
}

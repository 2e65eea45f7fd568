/*
 * Drives a file upgrade of a remote device: commands and replies go as JSON frames over UDP, and
 * the device fetches the file itself over HTTP. The constructor starts the HTTP file service and
 * the UDP listener, stores session values in static fields and sends updateRequest. The static
 * Receive handlers then move the exchange along: a successful updateRequest reply sends
 * updateFileStart with the download URL, and an updateFileStop request is acknowledged and
 * followed by updateFileFinish. An updateStop request is acknowledged and reported as Success.
 * Almost every step raises NotifyTransferResultEvent with commuOutTime and a status, and a second
 * instance overwrites the shared static state.
 */
using lib_sip_upgrade.Common;
using lib_sip_upgrade.Enum;
using lib_sip_upgrade.Model;
using lib_sip_upgrade.Util;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Web;

namespace lib_sip_upgrade
{
    public class ResourceBase
    {
        /// <summary>
        /// UDP frame builder assigned only in the constructor; the static handlers use it too, so
        /// an instance must exist before any of them runs.
        /// </summary>
        private static CommBase connect;
        private static UdpCommon udpCommon;
        /// <summary>
        /// First argument of every NotifyTransferResultEvent; starts at 10 and is replaced by the
        /// spendTime each reportUpdateState carries.
        /// </summary>
        public static int commuOutTime = 10;//通讯超时时间设置
        public event Func<string, int, int, bool> NotifyTransferProcessEvent;
        /// <summary>
        /// Static, so it must be subscribed before construction to see the status raised by the
        /// first updateRequest; receives commuOutTime and the status.
        /// </summary>
        public static event Func<int, EnumTransferResult, bool> NotifyTransferResultEvent;
        /// <summary>
        /// Replaced on every UpdateRequest by a 32-hex-digit GUID without hyphens ("N" format);
        /// UpdateFileStart sends the same value so the device can match both commands.
        /// </summary>
        private static string globalUpdateId = "";
        /// <summary>
        /// Head, device id, name and file path are fixed by the constructor and read later by
        /// static handlers that get no instance.
        /// </summary>
        private static string ghead = "";
        private static string gdeviceId = "";
        private static string gdeviceName = "";
        private static string gfilePath = "";
        /// <summary>
        /// Order matters here: the HTTP service and the UDP listener are up before updateRequest
        /// goes out, so both the reply and the later download have something to reach.
        /// </summary>
        public ResourceBase(string localIp, string remoteIp, string filePath, string fileName, string deviceName)
        {
            Constant.LocalIp = localIp;
            Constant.RemoteIp = remoteIp;
            gfilePath = filePath;
            HttpService httpService = new HttpService(filePath);
            // int.Parse throws if Constant.HttpPort is not numeric, which aborts construction
            // before anything is sent.
            httpService.HttpUpdateService(Constant.LocalIp, int.Parse(Constant.HttpPort));
            httpService.NotifyTransferProcessEvent += HttpService_NotifyTransferProcessEvent;
            connect = new CommBase();

            udpCommon = new UdpCommon();
            udpCommon.CreateCommon();
            udpCommon.StartListening();
            // The whole file is read into memory to compute its MD5 and length; a missing path
            // throws here, after both services have already started.
            byte[] fileData = File.ReadAllBytes(filePath);
            FileInfoModel fileInfo = new FileInfoModel()
            {
                fileMD5 = Md5Helper.ComputeHash(fileData, false),
                fileName = fileName,
                fileSize = fileData.Length,
                fileType = SendTypeEnum.Program_BIN.ToString()
            };
            // The request advertises HTTP on the literal port 8500, given as a string.
            ProtocolModel protocols = new ProtocolModel()
            {
                port = 8500.ToString(),
                type = "http",
            };
            ghead = Constant.Head;
            // The device id is always "0" for sessions started by this constructor.
            gdeviceId = "0";
            gdeviceName = deviceName;
            UpdateRequest(ghead, gdeviceId, gdeviceName, fileInfo, protocols);
        }
        /// <summary>
        /// 接受http文件传输的文件百分比消息
        /// </summary>
        /// <param name="token"></param>
        /// <param name="size"></param>
        /// <param name="process"></param>
        /// <returns></returns>
        public bool HttpService_NotifyTransferProcessEvent(string token, int size, int process)
        {
            // Every progress callback is reported only as Ongoing; the percentage goes to the
            // console and the method always returns true.
            NotifyTransferResult(EnumTransferResult.Ongoing);

            Console.WriteLine(string.Format("文件已传输:{0},文件总大小:{1}", process, size));
            return true;
        }
        /// <summary>
        /// 升级请求指令请求处理 1
        /// </summary>
        public void UpdateRequest(string head, string deviceId, string deviceName, FileInfoModel fileInfoItem, ProtocolModel protocolsItem)
        {
            // A fresh id per call means a repeated request starts a new session id that later
            // commands will carry.
            globalUpdateId = Guid.NewGuid().ToString("N");
            // An empty or null head falls back to "GVSGVS".
            BaseModel<UpdateRequestModel> model = new BaseModel<UpdateRequestModel>()
            {
                head = string.IsNullOrEmpty(head) ? "GVSGVS" : head,
                timestamp = new TimeSpanHelper().GetTimeSpanReturnInt64(),
                payload = new PayloadModel<UpdateRequestModel>()
                {
                    cmd = "updateRequest",
                    data = new UpdateRequestModel()
                    {
                        deviceId = deviceId,
                        deviceName = deviceName,
                        updateId = globalUpdateId,
                        fileInfo = new System.Collections.Generic.List<FileInfoModel>() { fileInfoItem },
                        protocols = new System.Collections.Generic.List<ProtocolModel>() { protocolsItem }
                    }
                }
            };
            string sendData = Newtonsoft.Json.JsonConvert.SerializeObject(model);
            // The frame is addressed to the configured remote IP and UDP port and tagged with the
            // request id and a "指令"+cmd label.
            UdpBufferModel buff = connect.CreatUdpBuff(Constant.RemoteIp, Constant.UdpPort, sendData, model.requestId, "指令" + model.payload.cmd, 500);
            udpCommon.SendCode(buff.buf, Constant.RemoteIp, Constant.UdpPort);
            Console.WriteLine("1.执行升级请求指令");
            NotifyTransferResult(EnumTransferResult.Ongoing);
        }
        /// <summary>
        /// 升级文件传输开始指令
        /// </summary>
        /// <param name="sendTypeEnum"></param>
        /// <param name="protocolStart"></param>
        /// <param name="fileName"></param>
        /// <param name="fileMD5"></param>
        /// <param name="fileSize"></param>
        /// <returns></returns>
        private static void UpdateFileStart(string sendTypeEnum, Model.Protocol protocolStart, string fileName, string fileMD5, int fileSize)
        {
            // Static because it is called from ReceiveUpdateRequest; device values and update id
            // therefore come from the static fields, not parameters.
            BaseModel<UpdateFileStartModel> model = new BaseModel<UpdateFileStartModel>()
            {
                head = string.IsNullOrEmpty(ghead) ? "GVSGVS" : ghead,
                timestamp = new TimeSpanHelper().GetTimeSpanReturnInt64(),
                payload = new PayloadModel<UpdateFileStartModel>()
                {
                    cmd = "updateFileStart",
                    data = new UpdateFileStartModel()
                    {
                        deviceId = gdeviceId,
                        deviceName = gdeviceName,
                        updateId = globalUpdateId,
                        fileName = fileName,
                        fileSize = fileSize,
                        fileMD5 = fileMD5,
                        fileType = sendTypeEnum,
                        protocol = protocolStart
                    }
                }
            };
            string sendData = Newtonsoft.Json.JsonConvert.SerializeObject(model);
            UdpBufferModel buff = connect.CreatUdpBuff(Constant.RemoteIp, Constant.UdpPort, sendData, model.requestId, "指令" + model.payload.cmd, 500);
            udpCommon.SendCode(buff.buf, Constant.RemoteIp, Constant.UdpPort);
            Console.WriteLine("2.执行升级文件传输开始指令");
        }
        /// <summary>
        /// 升级文件传输结束指令请求处理 3
        /// </summary>
        public static void ReceiveUpdateFileStop(object mybuff)
        {
            Console.WriteLine("3.升级文件传输结束指令请求处理");
            // The argument must be a MyObjectModel; any other type makes recvModel null and the
            // next line throws.
            MyObjectModel recvModel = mybuff as MyObjectModel;
            var UpdateFileStopModel = Newtonsoft.Json.JsonConvert.DeserializeObject<BaseModel<UpdateFileStopModel>>(recvModel.mybuff);
            // The null-conditional chain treats a missing payload or data as failure, so no reply
            // is sent and Error is raised.
            if (UpdateFileStopModel?.payload?.data?.transferResult == EnumTransferResult.Success)
            {
                NotifyTransferResult(EnumTransferResult.Ongoing);
                Console.WriteLine("UpdateFileStop 回复成功");
            }
            else
            {
                NotifyTransferResult(EnumTransferResult.Error);
                Console.WriteLine("UpdateFileStop 回复失败");
                return;
            }
            // The reply reuses the device's requestId and head and is marked Reply, so the device
            // can pair it with its own request.
            BaseModel<FileStopResponeModel> responeModel = new BaseModel<FileStopResponeModel>()
            {
                requestId = recvModel.data.requestId,
                head = UpdateFileStopModel.head,
                timestamp = new TimeSpanHelper().GetTimeSpanReturnInt64(),
                type = EnumFrameType.Reply,
                payload = new PayloadModel<FileStopResponeModel>()
                {
                    resultCode = EnumResultCode.Success,
                    message = "Success",
                    cmd = "updateFileStop",
                    data = new FileStopResponeModel()
                    {
                        deviceId = UpdateFileStopModel.payload.data.deviceId,
                        deviceName = UpdateFileStopModel.payload.data.deviceName,
                        updateId = UpdateFileStopModel.payload.data.updateId
                    }
                }
            };
            string sendData = Newtonsoft.Json.JsonConvert.SerializeObject(responeModel);
            string ins_id = recvModel.data.requestId;
            string ip = recvModel.myIP;
            byte[] buf = Encoding.UTF8.GetBytes(sendData);//报文内容
            // Unlike outgoing commands, the reply goes back to the sender's address and port taken
            // from the received frame, not to Constant.RemoteIp.
            UdpBufferModel buff = connect.CreatUdpBuff(buf, buf.Length, ip, recvModel.port, 1, 500, 0, ins_id, (UdpDelegate)null, (UdpReceiveSuccess)null);
            udpCommon.SendCode(buff.buf, ip, recvModel.port);
            Console.WriteLine("3.升级文件传输结束指令回复");
            NotifyTransferResult(EnumTransferResult.Ongoing);
            // Finishing follows the acknowledgement; the updateId comes from the device's message
            // rather than globalUpdateId.
            UpdateFileFinish(ghead, gdeviceId, gdeviceName, UpdateFileStopModel.payload.data.updateId);
        }
        /// <summary>
        /// 升级文件传输完成指令 4
        /// </summary>
        private static void UpdateFileFinish(string head, string deviceId, string deviceName, string updateId)
        {
            // Head falls back to "GVSGVS" when empty, as in the other outgoing commands.
            BaseModel<UpdateFileFinishModel> model = new BaseModel<UpdateFileFinishModel>()
            {
                head = string.IsNullOrEmpty(head) ? "GVSGVS" : head,
                timestamp = new TimeSpanHelper().GetTimeSpanReturnInt64(),
                payload = new PayloadModel<UpdateFileFinishModel>()
                {
                    cmd = "updateFileFinish",
                    data = new UpdateFileFinishModel()
                    {
                        deviceId = deviceId,
                        deviceName = deviceName,
                        updateId = updateId,
                    }
                }
            };
            string sendData = Newtonsoft.Json.JsonConvert.SerializeObject(model);
            UdpBufferModel buff = connect.CreatUdpBuff(Constant.RemoteIp, Constant.UdpPort, sendData, model.requestId, "指令" + model.payload.cmd, 500);
            udpCommon.SendCode(buff.buf, Constant.RemoteIp, Constant.UdpPort);
            Console.WriteLine("4.执行升级文件传输完成指令");
            NotifyTransferResult(EnumTransferResult.Ongoing);
        }
        /// <summary>
        /// 升级状态上报指令 2
        /// </summary>
        public static void ReceiveReportUpdateState(object mybuff)
        {
            MyObjectModel recvModel = mybuff as MyObjectModel;
            // There is no result check here: every report is acknowledged, and a frame that
            // deserializes to null throws when its head is read.
            var reportUpdateStateModel = Newtonsoft.Json.JsonConvert.DeserializeObject<BaseModel<ReportUpdateStateModel>>(recvModel.mybuff);
            BaseModel<ReportUpdateStateResponeModel> responeModel = new BaseModel<ReportUpdateStateResponeModel>()
            {
                requestId = recvModel.data.requestId,
                head = reportUpdateStateModel.head,
                timestamp = new TimeSpanHelper().GetTimeSpanReturnInt64(),
                type = EnumFrameType.Reply,
                payload = new PayloadModel<ReportUpdateStateResponeModel>()
                {
                    resultCode = EnumResultCode.Success,
                    message = "Success",
                    cmd = "reportUpdateState",
                    data = new ReportUpdateStateResponeModel()
                    {
                        updateId = reportUpdateStateModel.payload.data.updateId,
                    }
                }
            };
            string sendData = Newtonsoft.Json.JsonConvert.SerializeObject(responeModel);
            string ins_id = recvModel.data.requestId;
            string ip = recvModel.myIP;
            byte[] buf = Encoding.UTF8.GetBytes(sendData);//报文内容
            // Same reply path as the other handlers: raw UTF-8 bytes sent to the sender's IP and
            // port.
            UdpBufferModel buff = connect.CreatUdpBuff(buf, buf.Length, ip, recvModel.port, 1, 500, 0, ins_id, (UdpDelegate)null, (UdpReceiveSuccess)null);
            udpCommon.SendCode(buff.buf, ip, recvModel.port);
            int spendTime;
            // TryParse leaves 0 for null or non-numeric text, so "30" sets commuOutTime to 30 and
            // "abc" sets it to 0.
            int.TryParse(reportUpdateStateModel?.payload?.data?.spendTime, out spendTime);
            commuOutTime = spendTime;
            NotifyTransferResult(EnumTransferResult.Ongoing);
        }
        /// <summary>
        /// 升级结束指令请求处理
        /// </summary>
        public static void ReceiveUpdateStop(object mybuff)
        {
            Console.WriteLine("5.升级结束指令请求处理");
            MyObjectModel recvModel = mybuff as MyObjectModel;
            var updateStopModel = Newtonsoft.Json.JsonConvert.DeserializeObject<BaseModel<UpdateStopModel>>(recvModel.mybuff);
            // Success is judged by updateResult against EnumRequestResult, not by the payload
            // resultCode the reply handlers check.
            if (updateStopModel?.payload?.data?.updateResult == EnumRequestResult.Success)
            {
                NotifyTransferResult(EnumTransferResult.Ongoing);
            }
            else
            {
                NotifyTransferResult(EnumTransferResult.Error);
                return;
            }
            BaseModel<UpdateStopResponeModel> responeModel = new BaseModel<UpdateStopResponeModel>()
            {
                requestId = recvModel.data.requestId,
                head = updateStopModel.head,
                timestamp = new TimeSpanHelper().GetTimeSpanReturnInt64(),
                type = EnumFrameType.Reply,
                payload = new PayloadModel<UpdateStopResponeModel>()
                {
                    resultCode = EnumResultCode.Success,
                    message = "Success",
                    cmd = "updateStop",
                    data = new UpdateStopResponeModel()
                    {
                        deviceId = updateStopModel.payload.data.deviceId,
                        deviceName = updateStopModel.payload.data.deviceName,
                        updateId = updateStopModel.payload.data.updateId,
                    }
                }
            };
            string sendData = Newtonsoft.Json.JsonConvert.SerializeObject(responeModel);
            string ins_id = recvModel.data.requestId;
            string ip = recvModel.myIP;
            byte[] buf = Encoding.UTF8.GetBytes(sendData);//报文内容
            UdpBufferModel buff = connect.CreatUdpBuff(buf, buf.Length, ip, recvModel.port, 1, 500, 0, ins_id, (UdpDelegate)null, (UdpReceiveSuccess)null);
            udpCommon.SendCode(buff.buf, ip, recvModel.port);
            Console.WriteLine("5.升级结束指令回复");
            // Raised only here, after the updateStop acknowledgement has been sent.
            NotifyTransferResult(EnumTransferResult.Success);
        }
        /// <summary>
        /// 所有后台查询执行
        /// </summary>
        public static void ReceiveSearch(object mybuff)
        {
            // Deserializes the search frame and reads its data, but sends no reply and raises no
            // event.
            MyObjectModel recvModel = mybuff as MyObjectModel;
            var searchDeviceModel = Newtonsoft.Json.JsonConvert.DeserializeObject<BaseModel<SearchDeviceModel>>(recvModel.mybuff);
            SearchDeviceModel deviceData = searchDeviceModel?.payload?.data;
        }
        /// <summary>
        /// 升级请求指令回复处理
        /// </summary>
        public static void ReceiveUpdateRequest(object mybuff)
        {
            MyObjectModel recvModel = mybuff as MyObjectModel;
            var updateRequestModel = Newtonsoft.Json.JsonConvert.DeserializeObject<BaseModel<object>>(recvModel.mybuff);
            Console.WriteLine("1.升级请求指令回复处理");
            // A new token per reply; it is placed next to the file URL in the updateFileStart
            // parameters.
            string token = Guid.NewGuid().ToString("N");
            // Only a Success resultCode in the reply starts the transfer; anything else, including
            // an empty payload, raises Error.
            if (updateRequestModel?.payload?.resultCode == EnumResultCode.Success)
            {
                // The file is read again here, so MD5 and size reflect the file at this moment,
                // not at construction.
                byte[] fileData = File.ReadAllBytes(gfilePath);
                FileInfo fileInfo = new FileInfo(gfilePath);
                NotifyTransferResult(EnumTransferResult.Ongoing);
                Model.Protocol ProtocolInfo = new Model.Protocol()
                {
                    type = "http",
                    port = Constant.HttpPort,
                    parameter = new Parameter()
                    {
                        fileUrl = "http://" + Constant.LocalIp + ":" + Constant.HttpPort + "/" + fileInfo.Name,
                        token = token
                    }
                };
                UpdateFileStart(SendTypeEnum.Program_BIN.ToString(), ProtocolInfo, fileInfo.Name, Md5Helper.ComputeHash(fileData, false), fileData.Length);
            }
            else
            {
                NotifyTransferResult(EnumTransferResult.Error);
            }
        }
        /// <summary>
        /// 发送通知消息
        /// </summary>
        /// <param name="enumTransfer"></param>
        private static void NotifyTransferResult(EnumTransferResult enumTransfer)
        {
            // Skipped when nobody subscribed; with several subscribers only the last return value
            // would come back, and it is ignored.
            if (NotifyTransferResultEvent != null)
            {
                NotifyTransferResultEvent.Invoke(commuOutTime, enumTransfer);
            }
        }
        /// <summary>
        /// 升级文件传输开始指令回复处理
        /// </summary>
        public static void ReceiveUpdateFileStart(object mybuff)
        {
            // Only reports status; no command follows, and the exchange continues with HTTP
            // progress and the device's updateFileStop.
            Console.WriteLine("2.升级文件传输开始指令回复处理");
            MyObjectModel recvModel = mybuff as MyObjectModel;
            var updateFileStartModel = Newtonsoft.Json.JsonConvert.DeserializeObject<BaseModel<object>>(recvModel.mybuff);
            if (updateFileStartModel?.payload?.resultCode == EnumResultCode.Success)
            {
                NotifyTransferResult(EnumTransferResult.Ongoing);
                Console.WriteLine("UpdateFileStart 回复成功");
            }
            else
            {
                NotifyTransferResult(EnumTransferResult.Error);
                Console.WriteLine("UpdateFileStart 回复失败");
            }
        }
        /// <summary>
        /// 执行升级文件传输完成指令回复处理 4
        /// </summary>
        public static void ReceiveUpdateFileFinish(object mybuff)
        {
            Console.WriteLine("4.升级文件传输完成指令回复处理");
            MyObjectModel recvModel = mybuff as MyObjectModel;
            var updateFileFinish = Newtonsoft.Json.JsonConvert.DeserializeObject<BaseModel<object>>(recvModel.mybuff);
            // A Success resultCode keeps the status Ongoing; the session ends as Success only when
            // the device sends updateStop.
            if (updateFileFinish?.payload?.resultCode == EnumResultCode.Success)
            {
                NotifyTransferResult(EnumTransferResult.Ongoing);
                Console.WriteLine("UpdateFileFinish 回复成功");
            }
            else
            {
                NotifyTransferResult(EnumTransferResult.Error);
                Console.WriteLine("UpdateFileFinish 回复失败");
            }
        }
    }
}

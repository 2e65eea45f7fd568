using lib_sip_upgrade.Enum;
using System.Collections.Generic;

namespace lib_sip_upgrade.Model
{
    /// <summary>
    /// payload.data of the upgrade commands (updateRequest, updateFileStart, updateFileStop,
    /// updateFileFinish, reportUpdateState, updateStop) and their replies.
    /// </summary>
    public class FileInfoModel
    {
        public string fileName { get; set; }
        public int fileSize { get; set; }
        public string fileMD5 { get; set; }
        public string fileType { get; set; }
    }

    public class ProtocolModel
    {
        public string type { get; set; }
        public string port { get; set; }
    }

    public class Protocol : ProtocolModel
    {
        public Parameter parameter { get; set; }
    }

    public class Parameter
    {
        public string fileUrl { get; set; }
        public string token { get; set; }
    }

    public class UpdateFileFinishModel
    {
        public string deviceId { get; set; }
        public string deviceName { get; set; }
        public string updateId { get; set; }
    }

    public class FileStopResponeModel : UpdateFileFinishModel { }

    public class UpdateStopResponeModel : UpdateFileFinishModel { }

    public class UpdateRequestModel : UpdateFileFinishModel
    {
        public List<FileInfoModel> fileInfo { get; set; }
        public List<ProtocolModel> protocols { get; set; }
    }

    public class UpdateFileStartModel : UpdateFileFinishModel
    {
        public string fileName { get; set; }
        public int fileSize { get; set; }
        public string fileMD5 { get; set; }
        public string fileType { get; set; }
        public Protocol protocol { get; set; }
    }

    public class UpdateFileStopModel : UpdateFileFinishModel
    {
        public EnumTransferResult transferResult { get; set; }
    }

    public class UpdateStopModel : UpdateFileFinishModel
    {
        public EnumRequestResult updateResult { get; set; }
    }

    public class ReportUpdateStateResponeModel
    {
        public string updateId { get; set; }
    }

    public class ReportUpdateStateModel : ReportUpdateStateResponeModel
    {
        /// <summary>
        /// 升级耗时(秒), sent as text; it becomes the timeout of the next UpgradeMessageEvent.
        /// </summary>
        public string spendTime { get; set; }
    }
}

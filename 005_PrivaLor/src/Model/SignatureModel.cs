/*
 * Nested data classes forming one signing request: SignatureModel wraps a SignatureRequestModel,
 * which holds a config version, product, hardware and package records, and a list with one
 * FirmwareInfoModel per image. Every leaf value, including file sizes, offsets and hashes, is a
 * string, so parsing and formatting are left to the code that fills or reads the tree. None of the
 * classes creates its child objects, so each reference starts out null.
 */
using System;
using System.Collections.Generic;

namespace PrivaLor.Model
{
    public class SignatureModel
    {

        public SignatureRequestModel SignatureRequest { get; set; }

        /// <summary>
        /// Declared inside SignatureModel, so code elsewhere refers to it as
        /// SignatureModel.SignatureRequestModel, as with the other nested classes.
        /// </summary>
        public class SignatureRequestModel
        {
            public string ConfigVersion { get; set; }
            public ProductInfoModel ProductInfo { get; set; }

            public HardwareInfoModel HardwareInfo { get; set; }

            public PackageInfoModel PackageInfo { get; set; }

            /// <summary>
            /// Null until a caller assigns a list; an empty list means no firmware entries, while
            /// PackageInfo still describes the whole upgrade.
            /// </summary>
            public List<FirmwareInfoModel> FirmwareInfo { get; set; }
        }

        public class ProductInfoModel
        {
            /// <summary>
            /// 系统型号
            /// </summary>
            public string ProductName { get; set; }

            /// <summary>
            /// 生产厂家
            /// </summary>
            public string Manufacturer { get; set; }
        }

        public class HardwareInfoModel
        {
            /// <summary>
            /// 主芯片
            /// </summary>
            public string MainChip { get; set; }

            /// <summary>
            /// 单片机
            /// </summary>
            public string MCU { get; set; }


            /// <summary>
            /// 硬件版本，具体版本，格式“XY.Z”
            /// </summary>
            public string HardwareVersion { get; set; }
        }

        /// <summary>
        /// 记录整个升级的版本信息
        /// </summary>
        public class PackageInfoModel
        {

            /// <summary>
            /// Unlike FirmwareInfoModel, the package record carries no size, path, offset or hash,
            /// only a name, version and file type.
            /// </summary>
            public string Name { get; set; }
            /// <summary>
            /// 整包升级版本号
            /// </summary>
            public string Version { get; set; }

            /// <summary>
            /// 文件格式，写死为 8546-1
            /// </summary>
            public string FileType { get; set; }


        }

        /// <summary>
        /// 记录升级固件信息
        /// </summary>
        public class FirmwareInfoModel
        {
            /// <summary>
            /// 固件标识名
            /// </summary>
            public string Name { get; set; }
            /// <summary>
            /// 固件升级版本号
            /// </summary>
            public string Version { get; set; }

            /// <summary>
            /// 文件格式，写死为 8546-1
            /// </summary>
            public string FileType { get; set; }

            /// <summary>
            /// 升级包总长度
            /// </summary>
            public string FileSize { get; set; }

            /// <summary>
            /// 升级包路径
            /// </summary>
            public string FilePath { get; set; }

            /// <summary>
            /// 数据区偏移量
            /// </summary>
            public string FileOffset { get; set; }

            /// <summary>
            /// 散列算法
            /// </summary>
            public string HashCrypto { get; set; }

            /// <summary>
            /// 散列值
            /// </summary>
            public string HashValue { get; set; }


        }

    }
}

using System;
using System.Collections.Generic;

namespace DataBridge.Models
{
    /// <summary>
    /// 上报生成HTML包
    /// </summary>
    [Serializable]
    public class ReportDownDto
    {
        /// <summary>
        /// Creates the child objects up front so deserialization or callers never see null patient
        /// or scanfiles.
        /// </summary>
        public ReportDownDto()
        {
            this.patient = new ReportDownPatientDto();
            this.scanfiles = new List<ReportDownScanFileDto>();
        }

        /// <summary>
        /// 归档号
        /// </summary>
        public string assortid { get; set; }

        /// <summary>
        /// 归档人姓名
        /// </summary>
        public string scanusername { get; set; }

        /// <summary>
        /// 归档人工号
        /// </summary>
        public string scanusercode { get; set; }

        /// <summary>
        /// 采集器ID
        /// </summary>
        public string collectorid { get; set; }

        /// <summary>
        /// IP
        /// </summary>
        public string ip { get; set; }

        /// <summary>
        /// 病患信息
        /// </summary>
        public ReportDownPatientDto patient { get; set; }

        /// <summary>
        /// 文件
        /// </summary>
        public List<ReportDownScanFileDto> scanfiles { get; set; }
    }
    /// <summary>
    /// 病患信息
    /// </summary>
    [Serializable]
    public class ReportDownPatientDto
    {
        /// <summary>
        /// 就诊号 上传
        /// </summary>
        public string jzh { get; set; }

        /// <summary>
        /// 几次住院 上传
        /// </summary>
        public int admisstimes { get; set; }

        /// <summary>
        /// 患者ID
        /// </summary>
        public string patientid { get; set; }

        /// <summary>
        /// 扫描位置
        /// </summary>
        public string storagelocation { get; set; }
    }
    /// <summary>
    /// 文件
    /// </summary>
    [Serializable]
    public class ReportDownScanFileDto
    {
        /// <summary>
        /// 下载的url
        /// </summary>
        public string downurl { get; set; }

        /// <summary>
        /// 文件来源类型
        /// </summary>
        public int? filesource { get; set; }

        /// <summary>
        /// 文件存储类型
        /// </summary>
        public int? filestoragetype { get; set; }

        /// <summary>
        /// 文件名称
        /// </summary>
        public string filetitle { get; set; }

        /// <summary>
        /// 文件类型
        /// </summary>
        public int? filetype { get; set; }

        /// <summary>
        /// 文件绑定序列号
        /// </summary>
        public string serialnum { get; set; }

        /// <summary>
        /// 任务ID
        /// </summary>
        public string taskid { get; set; }


    }



    /// <summary>
    /// 上报数据模型
    /// </summary>
    public class ReportInfo
    {
        /// <summary>
        /// 归档号 上传
        /// </summary>
        public string assortid { get; set; }


        /// <summary>
        /// 归档人姓名 如果不下传名字生成为HOST 后台规定
        /// </summary>
        public string scanusername { get; set; }

        /// <summary>
        /// 归档人工号
        /// </summary>
        public string scanusercode { get; set; }

        /// <summary>
        /// 采集器ID 上传 后台一致规定 99元素组成的ID
        /// </summary>
        public string collectorid { get; set; }

        /// <summary>
        /// IP 上传
        /// </summary>
        public string ip { get; set; }
        /// <summary>
        /// 病患
        /// </summary>
        public ReportPatient patient { get; set; }
        /// <summary>
        /// 文件
        /// </summary>
        public List<ReportFile> scanfiles { get; set; }
    }
    /// <summary>
    /// 病患详细信息
    /// </summary>
    public class ReportPatient
    {
        /// <summary>
        /// 就诊号 上传
        /// </summary>
        public string jzh { get; set; }

        /// <summary>
        /// 住院次数 上传
        /// </summary>
        public string admisstimes { get; set; }

        /// <summary>
        /// 患者ID 上传
        /// </summary>
        public string patientid { get; set; }

        /// <summary>
        /// 存储位置 上传
        /// </summary>
        public string storagelocation { get; set; }
    }
    /// <summary>
    /// 报告文件传输对象
    /// </summary>
    public class ReportFile
    {
        /// <summary>
        /// 下载的url 上传 注意 不够时需要再报接口中进行组建
        /// </summary>
        public string downurl { get; set; }

        /// <summary>
        /// 文件来源类型 上传
        /// </summary>
        public string filesource { get; set; }

        /// <summary>
        /// 文件存储类型 上传
        /// </summary>
        public string filestoragetype { get; set; }

        /// <summary>
        /// 文件名称 上传
        /// </summary>
        public string filetitle { get; set; }

        /// <summary>
        /// 文件类型 上传
        /// </summary>
        public string filetype { get; set; }

        /// <summary>
        /// 文件绑定序列号
        /// </summary>
        public string serialnum { get; set; }

        /// <summary>
        /// 文件第一次上传时的系统时间
        /// </summary>
        public string sortdate { get; set; }
        /// <summary>
        /// 任务ID
        /// </summary>
        public string taskid { get; set; }


    }
}

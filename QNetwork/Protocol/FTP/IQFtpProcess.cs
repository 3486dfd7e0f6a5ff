/*
 * Contract behind the FTP commands: it tracks a current folder and file, lists folders and files
 * as separate lists, reports file sizes and hands out file contents as a Stream. Each method
 * reports success through its bool result.
 */
using System.Collections.Generic;
using System.IO;

namespace QNetwork.Protocol.FTP
{
    public interface IQFtpProcess
    {
        /// <summary>
        /// 设置接口对应的当前目录结构
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        bool SetCurrentFolder(string data);
        string GetCurrentFolder();
        bool GetList(out List<CQFtpProcess_ListData> folders, out List<CQFtpProcess_ListData> files);
        bool GetSize(string file,out long size);
        bool SetCurrentFile(string data);
        /// <summary>
        /// 获得设置接口对应的当前文件的传输数据
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        bool GetCurrentFile(string file, out Stream data);
        /// <summary>
        /// This overload takes no file argument and yields a string rather than a stream.
        /// </summary>
        bool GetCurrentFile(out string data);

    }
}

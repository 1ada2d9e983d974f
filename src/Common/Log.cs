/*
 * Appends text logs to dated files under a base folder. Log formats each entry, either an
 * exception report or a list of lines under one shared timestamp. It picks the folder from the
 * LogType and an optional subfolder, and the file name from the date and an optional prefix.
 * FilesOperation creates the folder and appends the text under a static lock. Every public Log
 * method catches its own exceptions, so a failed write is silent, and TypeHelper turns an enum
 * value into its Description text, which ManualScale uses as the file prefix.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Reflection;

namespace PCManualScale.Common
{
    public class Log
    {
        /// <summary>
        /// Returns the one instance created when the class loads, whose folder is the application
        /// base directory; it is never reassigned.
        /// </summary>
        public static Log GetIns()
        {
            return _instance;
        }

        /// <summary>
        /// Builds a new Log on every call with nothing cached, so two calls with the same path give
        /// separate objects writing to the same files.
        /// </summary>
        public static Log GetIns(string strLogPath)
        {
            return new Log(strLogPath);
        }

        /// <summary>
        /// 同步設備對象
        /// </summary>
        private object lockHelper = new object();
        private static Log _instance = new Log();

        private string LogPath = AppDomain.CurrentDomain.BaseDirectory;

        /// <summary>
        /// Handshake logs go under Readme rather than Log; the enum name, such as "Error", is also
        /// printed in each error block.
        /// </summary>
        public enum LogType
        {
            System=0,
            Error=10,
            SqlError=20,
            Handshake=30
        }

        public Log()
            : this(AppDomain.CurrentDomain.BaseDirectory)
        { }

        public Log(string strLogPath)
        {
            // LogPath is joined to the subfolder text with no separator added, so for the first
            // two WriteLog overloads it must end in a backslash: "<dir>" would give
            // "<dir>Log\System\".
            LogPath = strLogPath;
        }

        /// <summary>
        /// 保存普通日誌
        /// </summary>
        /// <param name="LogStr"></param>
        /// <param name="logType"></param>
        private void WriteLog(string LogStr, LogType logType)
        {
            try
            {
                string Path = LogPath;
                // A LogType value outside the four named ones adds no subfolder, so the month
                // folder lands directly in LogPath.
                switch (logType)
                {
                    case LogType.System:
                        Path += @"Log\System\";
                        break;
                    case LogType.Error:
                        Path += @"Log\Error\";
                        break;
                    case LogType.SqlError:
                        Path += @"Log\SqlError\";
                        break;
                    case LogType.Handshake:
                        Path += @"Readme\Handshake\";
                        break;
                }
                // The month and day come from one DateTime.Now reading, so a write right at
                // midnight lands in the folder of its own day.
                DateTime nowTime = System.DateTime.Now;
                Path += nowTime.ToString("yyyyMM") + @"\";
                string FileName = nowTime.ToString("yyyy-MM-dd") + ".log";
                FilesOperation fs = new FilesOperation();
                // With Error the file is "<base>Log\Error\yyyyMM\yyyy-MM-dd.log", one per day
                // inside a folder per month; the bool from SaveFile is dropped, so a failed write
                // is not reported.
                fs.SaveFile(Path, FileName, LogStr);
            }
            catch
            {
            }
        }

        /// <summary>
        /// 保存普通日誌
        /// </summary>
        /// <param name="LogStr"></param>
        /// <param name="logType"></param>
        private void WriteLog(string LogStr, LogType logType, string LogFileName)
        {
            try
            {
                string Path = LogPath;
                switch (logType)
                {
                    case LogType.System:
                        Path += @"Log\System\";
                        break;
                    case LogType.Error:
                        Path += @"Log\Error\";
                        break;
                    case LogType.SqlError:
                        Path += @"Log\SqlError\";
                        break;
                    case LogType.Handshake:
                        Path += @"Readme\Handshake\";
                        break;
                }
                DateTime nowTime = System.DateTime.Now;
                Path += nowTime.ToString("yyyyMM") + @"\";
                // Prefix and date are joined with an underscore, so LogFileName "Scale" gives
                // "Scale_yyyy-MM-dd.log" and a null LogFileName gives "_yyyy-MM-dd.log".
                string FileName = LogFileName + "_" + nowTime.ToString("yyyy-MM-dd") + ".log";
                FilesOperation fs = new FilesOperation();
                fs.SaveFile(Path, FileName, LogStr);
            }
            catch
            {
            }
        }

        /// <summary>
        /// With LogFilePath "A" and System the folder is "&lt;base&gt;\Log\System\A\yyyyMM\". This
        /// overload adds its own leading backslash; Handshake goes under Readme, as in the others.
        /// </summary>
        private void WriteLog(string LogStr, LogType logType, string LogFileName,string LogFilePath=null)
        {
            // Only the four-argument WriteReadmeLog reaches this overload; three-argument calls
            // bind to the overload above, since C# prefers a candidate that needs no default
            // value.
            try
            {
                string Path = LogPath;
                switch (logType)
                {
                    case LogType.System:
                        // A null LogFilePath adds nothing, but an empty string is not null and
                        // adds a lone backslash.
                        Path += @"\Log\System\" + (LogFilePath == null ? "" : LogFilePath + @"\");

                        break;
                    case LogType.Error:
                        Path += @"\Log\Error\" + (LogFilePath == null ? "" : LogFilePath + @"\");
                        break;
                    case LogType.SqlError:
                        Path += @"\Log\SqlError\" + (LogFilePath == null ? "" : LogFilePath + @"\");
                        break;
                    case LogType.Handshake:
                        Path += @"\Readme\Handshake\" + (LogFilePath == null ? "" : LogFilePath + @"\");
                        break;
                }
                DateTime nowTime = System.DateTime.Now;
                Path += nowTime.ToString("yyyyMM") + @"\";
                string FileName = LogFileName + "_" + nowTime.ToString("yyyy-MM-dd") + ".log";
                FilesOperation fs = new FilesOperation();
                fs.SaveFile(Path, FileName, LogStr);
            }
            catch
            {
            }
        }

        /// <summary>
        ///  保存錯誤日誌
        /// </summary>
        public void WriteErrorLog(Exception ex, LogType logType)
        {
            try
            {
                // A null ex throws when first read below; the catch swallows it and nothing is
                // written.
                DateTime nowTime = System.DateTime.Now;
                // The millisecond part is not zero-padded: 7 ms ends the stamp as ":7] " and 345
                // ms as ":345] ", so stamps differ in width.
                string strTime = "[" + nowTime.ToString("yyyy-MM-dd HH:mm:ss:") + nowTime.Millisecond.ToString() + "] ";
                System.Text.StringBuilder strbuild = new System.Text.StringBuilder();
                strbuild.AppendLine("----------------------------------");
                // GetBaseException follows InnerException to the innermost exception; with no
                // inner one it returns ex itself, so these two lines repeat the message and stack
                // written below.
                strbuild.AppendFormat("{0} Error Msg：{1}", strTime, ex.GetBaseException().Message);//获取最里层的错误实例
                strbuild.AppendLine();
                strbuild.AppendFormat("{0} Stack：{1}", strTime, ex.GetBaseException().StackTrace);//获取最里层的错误位置
                strbuild.AppendLine();
                strbuild.AppendFormat("{0} Ect：{1}", strTime, logType);
                strbuild.AppendLine();
                strbuild.AppendFormat("{0} {1}", strTime, ex.Message.ToString());
                strbuild.AppendLine();
                strbuild.AppendFormat("{0} {1}", strTime, ex.Source);
                strbuild.AppendLine();
                strbuild.AppendFormat("{0} {1}", strTime, ex.StackTrace);
                strbuild.AppendLine();
                strbuild.AppendLine("----------------------------------");
                // Two arguments select the first WriteLog overload, so the block goes to
                // "yyyy-MM-dd.log" with no prefix.
                WriteLog(strbuild.ToString(), logType);
            }
            catch (Exception)
            { }
        }

        /// <summary>
        ///  保存錯誤日誌
        /// </summary>
        public void WriteErrorLog(Exception ex, LogType logType, string LogFileName)
        {
            try
            {
                DateTime nowTime = System.DateTime.Now;
                string strTime = "[" + nowTime.ToString("yyyy-MM-dd HH:mm:ss:") + nowTime.Millisecond.ToString() + "] ";
                System.Text.StringBuilder strbuild = new System.Text.StringBuilder();
                strbuild.AppendLine("----------------------------------");
                strbuild.AppendFormat("{0} Error Msg：{1}", strTime, ex.GetBaseException().Message);//获取最里層的错误实例
                strbuild.AppendLine();
                strbuild.AppendFormat("{0} Stack：{1}", strTime, ex.GetBaseException().StackTrace);//获取最里层的错误位置
                strbuild.AppendLine();
                strbuild.AppendFormat("{0} Ect：{1}", strTime, logType);
                strbuild.AppendLine();
                strbuild.AppendFormat("{0} {1}", strTime, ex.Message.ToString());
                strbuild.AppendLine();
                strbuild.AppendFormat("{0} {1}", strTime, ex.Source);
                strbuild.AppendLine();
                strbuild.AppendFormat("{0} {1}", strTime, ex.StackTrace);
                strbuild.AppendLine();
                strbuild.AppendLine("----------------------------------");
                // Three arguments bind to the prefix overload rather than the one with the
                // optional LogFilePath, so this report cannot go into a subfolder.
                WriteLog(strbuild.ToString(), logType, LogFileName);
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// 保存Readme日誌
        /// </summary>
        public void WriteReadmeLog(System.Collections.ArrayList arrMsg, LogType logType)
        {
            try
            {
                DateTime nowTime = System.DateTime.Now;
                // The time is read once, so every line of the block carries the same stamp however
                // long building it takes.
                string strTime = "[" + nowTime.ToString("yyyy-MM-dd HH:mm:ss:") + nowTime.Millisecond.ToString() + "] ";
                System.Text.StringBuilder strbuild = new System.Text.StringBuilder();
                strbuild.AppendLine("----------------------------------");
                // Each item is written through its ToString; a null item leaves just the stamp on
                // its line, and a null list throws here and is swallowed, writing nothing.
                foreach (object tmpMsg in arrMsg)
                {
                    strbuild.AppendFormat("{0} {1}", strTime, tmpMsg);
                    strbuild.AppendLine();
                }
                // An empty list still writes a block made only of the two separator lines.
                strbuild.AppendLine("----------------------------------");
                WriteLog(strbuild.ToString(), logType);
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// 保存Readme日誌
        /// </summary>
        public void WriteReadmeLog(System.Collections.Generic.List<string> ltMsg, LogType logType)
        {
            try
            {
                DateTime nowTime = System.DateTime.Now;
                string strTime = "[" + nowTime.ToString("yyyy-MM-dd HH:mm:ss:") + nowTime.Millisecond.ToString() + "] ";
                System.Text.StringBuilder strbuild = new System.Text.StringBuilder();
                strbuild.AppendLine("----------------------------------");
                // Items are typed as string here, so a null entry prints an empty message after
                // the stamp.
                foreach (string tmpMsg in ltMsg)
                {
                    strbuild.AppendFormat("{0} {1}", strTime, tmpMsg);
                    strbuild.AppendLine();
                }
                strbuild.AppendLine("----------------------------------");
                WriteLog(strbuild.ToString(), logType);
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// 保存Readme日誌
        /// </summary>
        public void WriteReadmeLog(System.Collections.ArrayList arrMsg, LogType logType, string LogFileName)
        {
            try
            {
                DateTime nowTime = System.DateTime.Now;
                string strTime = "[" + nowTime.ToString("yyyy-MM-dd HH:mm:ss:") + nowTime.Millisecond.ToString() + "] ";
                System.Text.StringBuilder strbuild = new System.Text.StringBuilder();
                strbuild.AppendLine("----------------------------------");
                foreach (object tmpMsg in arrMsg)
                {
                    strbuild.AppendFormat("{0} {1}", strTime, tmpMsg);
                    strbuild.AppendLine();
                }
                strbuild.AppendLine("----------------------------------");
                // As in WriteErrorLog with a prefix, three arguments reach the second WriteLog
                // overload and no subfolder is used.
                WriteLog(strbuild.ToString(), logType, LogFileName);
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// A three-argument call binds to the overload above, so this one runs only when
        /// LogFilePath is passed, and it is the only route to a subfolder under the type folder.
        /// </summary>
        public void WriteReadmeLog(System.Collections.ArrayList arrMsg, LogType logType, string LogFileName, string LogFilePath = null)
        {
            try
            {
                DateTime nowTime = System.DateTime.Now;
                string strTime = "[" + nowTime.ToString("yyyy-MM-dd HH:mm:ss:") + nowTime.Millisecond.ToString() + "] ";
                System.Text.StringBuilder strbuild = new System.Text.StringBuilder();
                strbuild.AppendLine("----------------------------------");
                foreach (object tmpMsg in arrMsg)
                {
                    strbuild.AppendFormat("{0} {1}", strTime, tmpMsg);
                    strbuild.AppendLine();
                }
                strbuild.AppendLine("----------------------------------");
                WriteLog(strbuild.ToString(), logType, LogFileName,LogFilePath);
            }
            catch (Exception)
            { }
        }
    }

    /// <summary>
    /// 文件習慣用
    /// </summary>
    public class FilesOperation
    {
        /// <summary>
        /// 保存普通日誌
        /// </summary>
        public bool SaveFile(string path, string fileName, string content, string encoding = "UTF-8")
        {
            // Every failure, from a bad folder name to a locked file, is caught inside, so a
            // caller never sees an exception, only false.
            try
            {
                bool re = false;
                // The lock is static, so it holds across the new FilesOperation that Log creates
                // for every write, and concurrent writes to the same file are serialised by it.
                lock (lockHelper)
                {
                    // Folder creation and the write happen under one lock, so blocks from two
                    // threads in this process are written one after the other, not mixed.
                    try
                    {
                        //創建文件夾
                        CreateDirectory(path);
                        // The false that CreateDirectory returns for an existing folder is
                        // ignored. FileMode.Append creates a missing file and otherwise writes at
                        // its end. path and fileName are joined directly, so path must end in a
                        // backslash, as every Log folder does.
                        using (System.IO.FileStream fs = new System.IO.FileStream(path + fileName, System.IO.FileMode.Append, System.IO.FileAccess.Write))
                        {
                            // encoding is a name for Encoding.GetEncoding; an unknown name throws
                            // here, after the file is already opened, and SaveFile returns false.
                            // With UTF-8 the writer emits a byte-order mark only when the stream
                            // starts at position zero, so a new file gets one and appends do not.
                            using (System.IO.StreamWriter sr = new System.IO.StreamWriter(fs, Encoding.GetEncoding(encoding)))  //"UTF-8"
                            {
                                sr.Write(content);
                            }
                        }
                        re = true;
                    }
                    catch
                    {
                    }
                }
                // re is set only once the content is written, so a failed write returns false.
                return re;
            }
            catch (Exception e)
            {
                return false;
            }
        }

        /// <summary>
        /// 創建文件夾
        /// </summary>
        /// <returns></returns>
        public bool CreateDirectory(string path)
        {
            
            try
            {

                // Returns true only when it made the folder: an existing folder and a failure both
                // give false, so false alone does not say whether the folder exists.
                if (!System.IO.Directory.Exists(path))
                {
                    // Directory.CreateDirectory builds every missing level, so a new month folder
                    // and any missing parents appear in one call.
                    System.IO.Directory.CreateDirectory(path);
                }
                else
                {
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        /// <summary>
        /// 同步設備對象
        /// </summary>
        private static object lockHelper = new object();
    }

    /// <summary>
    /// 使用DescriptionAttribute与反射获取相关说明，依赖具体类型
    /// <remark>可以根据需要更改代码</remark>
    /// </summary>
    public class TypeHelper
    {
        /// <summary>
        /// 定义静态引用
        /// </summary>
        private static TypeHelper _instance = new TypeHelper();

        /// <summary>
        /// 對外引用的實例函數
        /// </summary>
        /// <returns></returns>
        public static TypeHelper GetIns()
        {
            // The class has no instance fields, so the one shared instance carries no state
            // between callers.
            return _instance;
        }

        /// <summary>
        /// 获取描述
        /// </summary>
        public string GetDescription<T>(T en)
        {
            try
            {
                // A null en throws here and the catch returns an empty string.
                Type _type = en.GetType();
                // The member is looked up by the value's text: LogTypeEnum.IOManualScaleLog finds
                // its enum field, while a number cast to the enum with no named field finds none.
                MemberInfo[] memInfo = _type.GetMember(en.ToString());
                if (memInfo != null && memInfo.Length > 0)
                {
                    // Only the first member found is read, and attributes are not inherited from a
                    // base member.
                    object[] attrs = memInfo[0].GetCustomAttributes(typeof(System.ComponentModel.DescriptionAttribute), false);
                    if (attrs != null && attrs.Length > 0)
                        return ((System.ComponentModel.DescriptionAttribute)attrs[0]).Description;
                }
                // Without a Description the value's own text comes back, such as the enum name, or
                // the digits for an unnamed value.
                return en.ToString();
            }
            catch (Exception)
            {
                return "";
            }
        }
    }
}

/*
 * Appends a timestamped entry to a daily text file under c:\ToxComLog, creating the folder first
 * if needed. Any IOException is reported as text through msg instead of being thrown.
 */
using System;
using System.Text;
using System.IO;

namespace RemoteControl
{
    class RCWriteLog
    {
        public void writeLog(string xmlParam,string result,out string msg)
        { 
            string resultStr = "";
            
            try
            {
                // Year, month and day are joined without padding, so all entries from one day
                // share one file.
                string path = "RemoteControl" + "-" + System.DateTime.Now.Year.ToString()
                                    + System.DateTime.Now.Month.ToString() + System.DateTime.Now.Day.ToString() + ".txt";
                string floder = "c:\\ToxComLog";

                if (!Directory.Exists(floder))
                {
                   Directory.CreateDirectory(floder);
                }                

                path = floder + @"\" + path;

                StreamWriter swt = new StreamWriter(path, true, Encoding.UTF8);

                swt.WriteLine(String.Format("{0}\n{1}\n{2}", System.DateTime.Now.ToString(),
                    xmlParam.ToString(), result));

                swt.Close();
                swt.Dispose();

                resultStr = "";
            }
            catch (IOException e)
            {
                // Only IOException is caught; msg is empty on success and holds the failure text
                // otherwise.
                if (!string.IsNullOrEmpty(e.ToString()))
                {
                    resultStr = "写日志失败，出现异常信息：" + e.ToString();
                }
            }
            
            msg = resultStr;
        }
    }
}

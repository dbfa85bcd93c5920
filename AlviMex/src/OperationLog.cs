/*
 * Records method calls as JSON in a text file and reads them back as call arguments. Add appends
 * one OperationDump per call, holding the time, the caller's name and each argument with its
 * runtime type, followed by a blank line. GetOperationList splits the file on blank lines and
 * deserializes each block. GetArgs turns a dump back into an argument array, and ResetFile moves
 * the file aside so that logging starts a new one.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;

namespace AlviMex
{
    public class OperationDump
    {
        public DateTime ExecDate { get; set; }
        public string Method { get; set; }
        public List<(Type type, object val)> Parameters { get; set; }

        public object[] GetArgs()
        {
            var oa = new object[this.Parameters.Count];
            for (var i = 0; i < oa.Length; i++)
            {
                // After the JSON round trip a value may come back as another type, such as a long
                // for an int argument, so IConvertible types are converted back to the recorded
                // type. Other values are passed on as deserialized.
                if (Parameters[i].type.GetInterface("IConvertible") != null)
                {
                    oa[i] = Convert.ChangeType(Parameters[i].val, Parameters[i].type);
                    continue;
                }
                oa[i] = Parameters[i].val;
            }
            return oa;
        }
    }

    public class OperationLog
    {
        public string Path { get; }
        public bool IsActive { get; set; } = true;

        public OperationLog(string filePath)
        {
            this.Path = filePath;
        }

        /// <summary>
        /// Stores each value's runtime type next to it; a null argument throws, since GetType is
        /// called on it.
        /// </summary>
        public static List<(Type type, object val)> Args(params object[] ov)
        {
            var p = new List<(Type type, object val)>();
            foreach (var v in ov)
            {
                p.Add((v.GetType(), v));
            }
            return p;
        }

        /// <summary>
        /// CallerMemberName fills methodName with the calling member's name when the argument is
        /// left out. Nothing is written while IsActive is false.
        /// </summary>
        public void Add(List<(Type type, object val)> arguments, [CallerMemberName]string methodName = null)
        {
            if (!IsActive)
            {
                return;
            }
            using (var sw = new StreamWriter(Path, true))
            {
                var d = new OperationDump() { ExecDate = DateTime.Now, Method = methodName, Parameters = arguments };
                // The file is opened in append mode on each call, and the blank line after each
                // record is the separator GetOperationList splits on.
                sw.WriteLine(JsonConvert.SerializeObject(d, new JsonSerializerSettings { DateTimeZoneHandling = DateTimeZoneHandling.Unspecified }));
                sw.WriteLine();
            }
        }

        public List<OperationDump> GetOperationList()
        {
            var res = new List<OperationDump>();
            if (!File.Exists(Path))
            {
                return res;
            }
            var sb = new StringBuilder();
            using (var sr = new StreamReader(Path))
            {
                while (!sr.EndOfStream)
                {
                    // Lines are trimmed, so lines holding only whitespace also end a record.
                    var s = sr.ReadLine()?.Trim();
                    if (string.IsNullOrEmpty(s))
                    {
                        if (sb.Length > 0)
                        {
                            res.Add(JsonConvert.DeserializeObject<OperationDump>(sb.ToString()));
                            sb.Clear();
                        }
                    }
                    else
                    {
                        sb.AppendLine(s);
                    }
                }
            }
            // The last record is kept even when the file does not end with a blank line.
            if (sb.Length > 0)
            {
                res.Add(JsonConvert.DeserializeObject<OperationDump>(sb.ToString()));
            }
            return res;
        }

        public void ResetFile()
        {
            if (File.Exists(Path))
            {
                var dir = System.IO.Path.GetDirectoryName(Path);
                // The old file is renamed in the same folder with a timestamp to the second
                // inserted before its extension, in the form name_yyyyMMddHHmmss.ext. The next Add
                // then creates a new file.
                var newPath = System.IO.Path.Combine(dir, string.Format("{0}_{1:yyyyMMddHHmmss}{2}", System.IO.Path.GetFileNameWithoutExtension(Path), DateTime.Now, System.IO.Path.GetExtension(Path)));
                File.Move(Path, newPath);
            }
        }
    }
}

// Stand-in for the DRALATRAMgr COM component, which cannot be had on this machine. It does the
// manager's work plainly here: a repository folder, SQLite files, and sessions and tasks held in
// memory. Only the members that the pages call are here.
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Linq;
using Mono.Data.Sqlite;

namespace DRALATRAComLib
{
    public class DRALATRAMgr
    {
        const int E_SESSION = unchecked((int)0x80040654);
        const int E_NOCASE = unchecked((int)0x80040655);
        const int E_NOTFOUND = unchecked((int)0x80070002);
        const int E_FAIL = unchecked((int)0x80004005);
        const uint kSessionTimeout = 20;
        const string kCaseDb = "case.db";
        const string kIndexFile = "search.idx";

        class Session
        {
            public uint UserId;
            public uint CaseId;
            public DateTime LastUsed;
        }

        class RasTask
        {
            public string Result;
            public string File;
        }

        readonly object m_lock = new object();
        readonly Dictionary<string, Session> m_sessions = new Dictionary<string, Session>();
        readonly Dictionary<string, uint> m_userIds = new Dictionary<string, uint>();
        readonly Dictionary<string, RasTask> m_tasks = new Dictionary<string, RasTask>();

        string m_location = "", m_dbName = "", m_noiseWordsFile = "", m_reportPath = "", m_userName = "";

        // ***********************************************************************
        public void SetRASConfigEx(string location, string dbName, string tempPath, string logFile, string logLevelFile,
            string noiseWordsFile, string reportPath, string userName, bool navPaneExtractText)
        {
            m_location = location;
            m_dbName = dbName;
            m_noiseWordsFile = noiseWordsFile;
            m_reportPath = reportPath.TrimEnd('\\');
            m_userName = userName;
        }

        public void Locate(out string location, out string name, out string identity, out uint major, out uint minor,
            out string certificate, out string repositoryDomain, out string rasServerDomain, out string repositoryDomainName)
        {
            location = m_location;
            name = m_dbName;
            identity = m_userName;
            major = 5;
            minor = 0;
            certificate = "";
            repositoryDomain = Environment.UserDomainName;
            rasServerDomain = Environment.MachineName;
            repositoryDomainName = Environment.UserDomainName;
        }

        // ***********************************************************************
        public void Login(string user, string pwd, string rasId, string rasPwd, string accessToken, string clientApp,
            string clientMachine, out string sessionId, out uint timeout)
        {
            if (string.IsNullOrEmpty(user))
                throw new ArgumentException("The user name is empty.", "user");
            lock (m_lock)
            {
                uint userId;
                if (!m_userIds.TryGetValue(user, out userId))
                    m_userIds[user] = userId = (uint)m_userIds.Count + 1;
                sessionId = NewSession(userId, 0);
            }
            timeout = kSessionTimeout;
        }

        public void LoginUsingSessionId(string sessionId, string rasId, string rasPwd, string accessToken, string clientApp,
            string clientMachine, out string newSessionId, out uint timeout)
        {
            lock (m_lock)
            {
                Session session = GetSession(sessionId);
                newSessionId = NewSession(session.UserId, session.CaseId);
            }
            timeout = kSessionTimeout;
        }

        public void Logout(string sessionId)
        {
            lock (m_lock)
            {
                GetSession(sessionId);
                m_sessions.Remove(sessionId);
            }
        }

        public void TouchSession(string sessionId)
        {
            lock (m_lock)
                GetSession(sessionId);
        }

        public void FindSession(string sessionId, out uint userId, out uint caseId)
        {
            lock (m_lock)
            {
                Session session = GetSession(sessionId);
                userId = session.UserId;
                caseId = session.CaseId;
            }
        }

        public void OpenCase(string sessionId, uint caseId)
        {
            lock (m_lock)
            {
                GetSession(sessionId).CaseId = caseId;
                Directory.CreateDirectory(CaseFolder(caseId));
            }
        }

        public void CloseCase(string sessionId)
        {
            lock (m_lock)
                GetSession(sessionId).CaseId = 0;
        }

        // ***********************************************************************
        //  Files, in the folder of the session's open case; a file's name is name.type.
        //  A gzip body is already unpacked by the page's request filter.
        public void PutFile(IStream stream, string sessionId, string name, string type, string hash, bool gzip)
        {
            File.WriteAllBytes(Path.Combine(OpenCaseFolder(sessionId), name + "." + type), ReadStream(stream));
        }

        public void GetFile(IStream stream, string sessionId, string name, string type, string hash, bool gzip)
        {
            WriteFile(stream, Path.Combine(OpenCaseFolder(sessionId), name + "." + type));
        }

        public void FileExists(string sessionId, string name, string type, out bool exists)
        {
            exists = File.Exists(Path.Combine(OpenCaseFolder(sessionId), name + "." + type));
        }

        public void RemoveFile(string sessionId, string name, string type)
        {
            File.Delete(ExistingFile(Path.Combine(OpenCaseFolder(sessionId), name + "." + type)));
        }

        public void CopyContentFiles(string sessionId, bool hasOCR, string primarySrc, string ocrSrc, string primaryDest, string ocrDest, string newGuid)
        {
            string folder = OpenCaseFolder(sessionId);
            File.Copy(ExistingFile(Path.Combine(folder, primarySrc)), Path.Combine(folder, primaryDest), true);
            if (hasOCR)
                File.Copy(ExistingFile(Path.Combine(folder, ocrSrc)), Path.Combine(folder, ocrDest), true);
        }

        public void CleanUpFromCopy(string sessionId, bool hasOCR, string primaryFile, string ocrFile, out string taskId)
        {
            string folder = OpenCaseFolder(sessionId);
            var deleted = new List<string> { primaryFile };
            if (hasOCR)
                deleted.Add(ocrFile);
            foreach (string file in deleted)
                File.Delete(ExistingFile(Path.Combine(folder, file)));
            taskId = NewTask(string.Join(";", deleted), null);
        }

        public void GetActualContentDirectory(string sessionId, string navId, out string path)
        {
            path = Path.Combine(OpenCaseFolder(sessionId), navId);
        }

        public void GetAnnotationAttachmentFile(IStream stream, string sessionId, string filePath, string hash)
        {
            WriteFile(stream, Path.Combine(OpenCaseFolder(sessionId), filePath));
        }

        public void GetPexFile(IStream stream, string sessionId, string pexFile, string type, string name, string zipCrc)
        {
            WriteFile(stream, Path.Combine(OpenCaseFolder(sessionId), pexFile + "." + type));
        }

        public void UpdateOutlineReferencesinFile(string sessionId, int id, string title, string guid, string oldRef, string newRef,
            int oldType, int newType, ref string backupDir, out int count)
        {
            string folder = OpenCaseFolder(sessionId);
            string[] files = Directory.GetFiles(folder, guid + ".*");
            if (files.Length == 0)
                throw new COMException("There is no file " + guid + ".", E_NOTFOUND);
            string path = files[0];
            if (!string.IsNullOrEmpty(backupDir))
            {
                string backupFolder = Path.Combine(folder, backupDir);
                Directory.CreateDirectory(backupFolder);
                backupDir = Path.Combine(backupFolder, Path.GetFileName(path));
                File.Copy(path, backupDir, true);
            }
            string text = File.ReadAllText(path);
            string replaced = text.Replace(oldRef, newRef);
            count = (text.Length - text.Replace(oldRef, "").Length) / oldRef.Length;
            File.WriteAllText(path, replaced);
        }

        // ***********************************************************************
        //  Tasks run before their id is returned.
        public void CheckGalraNiaTaskProgress(string sessionId, string taskId, out uint percent, out string result)
        {
            lock (m_lock)
            {
                GetSession(sessionId);
                percent = 100;
                result = FindTask(taskId).Result;
            }
        }

        // ***********************************************************************
        //  SQL on the admin database or on the open case's database. The client's SQL runs as sent.
        public void SqlCmd(IStream stream, string sessionId, bool adminDb, string sql, string hash)
        {
            Query(sessionId, adminDb, sql, null, reader =>
            {
                var text = new StringBuilder();
                var values = new string[reader.FieldCount];
                for (int i = 0; i < values.Length; i++)
                    values[i] = reader.GetName(i);
                if (values.Length > 0)
                    text.Append(string.Join("\t", values)).Append('\n');
                while (values.Length > 0 && reader.Read())
                {
                    for (int i = 0; i < values.Length; i++)
                        values[i] = Convert.ToString(reader.GetValue(i), CultureInfo.InvariantCulture);
                    text.Append(string.Join("\t", values)).Append('\n');
                }
                reader.Close();
                if (values.Length == 0)
                    text.Append(reader.RecordsAffected);
                WriteStream(stream, Encoding.UTF8.GetBytes(text.ToString()));
            });
        }

        public void SqlCmdXml(IStream stream, string sessionId, bool adminDb, string sql, string hash)
        {
            Query(sessionId, adminDb, sql, null, reader => WriteRowsXml(stream, reader));
        }

        public void GetKeyFacts(IStream stream, string sessionId, int keyFactId)
        {
            Query(sessionId, false, "SELECT * FROM KeyFacts WHERE KeyFactID = @id", keyFactId, reader => WriteRowsXml(stream, reader));
        }

        public void GetFileAnnotationNav(IStream stream, string sessionId, int fileId, string fileName, string fileType, string extractImageText, bool extract)
        {
            Query(sessionId, false, "SELECT * FROM Annotations WHERE FileID = @id", fileId, reader => WriteRowsXml(stream, reader));
        }

        public void GetFileTxExhibitNav(IStream stream, string sessionId, int fileId, string fileName, string fileType, string navType)
        {
            Query(sessionId, false, "SELECT * FROM Exhibits WHERE FileID = @id", fileId, reader => WriteRowsXml(stream, reader));
        }

        // ***********************************************************************
        //  Search: a word index over the open case's files, a line a word: the word, then the files holding it.
        public void BuildSearchIndex(string sessionId, out string taskId)
        {
            taskId = NewTask(BuildIndex(OpenCaseFolder(sessionId)).ToString(), null);
        }

        public void UpdateSearchIndex(string sessionId, out string result)
        {
            result = BuildIndex(OpenCaseFolder(sessionId)).ToString();
        }

        public void GetSearchResultCount(string sessionId, string filtersXml, string reportGuid, out string taskId)
        {
            string index = Path.Combine(OpenCaseFolder(sessionId), kIndexFile);
            if (!File.Exists(index))
                throw new COMException("The search index has not been built.", E_NOTFOUND);
            var filesOfWord = File.ReadAllLines(index).Select(line => line.Split('\t')).ToDictionary(parts => parts[0], parts => parts.Skip(1));
            var hits = new HashSet<string>(filesOfWord.Values.SelectMany(files => files));
            foreach (string word in Words(Text(filtersXml)))
                hits.IntersectWith(filesOfWord.ContainsKey(word) ? filesOfWord[word] : Enumerable.Empty<string>());
            taskId = NewTask(hits.Count.ToString(), null);
        }

        // ***********************************************************************
        //  Reports: <report folder>/<reportGuid>.xml lists the case files that hold all the filter's words.
        public void GenerateReport(string sessionId, uint type, string filtersXml, ref string reportGuid, out string taskId)
        {
            string folder = OpenCaseFolder(sessionId);
            if (string.IsNullOrEmpty(reportGuid))
                reportGuid = Guid.NewGuid().ToString("N");
            HashSet<string> filter = Words(Text(filtersXml));
            var report = new XElement("Report", new XAttribute("Guid", reportGuid), new XAttribute("Type", type));
            foreach (var file in CaseWords(folder).Where(file => filter.IsSubsetOf(file.Value)))
                report.Add(new XElement("Item", new XAttribute("Id", report.Elements().Count() + 1), new XAttribute("File", file.Key)));
            Directory.CreateDirectory(FullPath(m_reportPath));
            report.Save(ReportPath(reportGuid));
            taskId = NewTask(report.Elements().Count().ToString(), null);
        }

        public void StartGetReportFile(string sessionId, string reportGuid, string filtersXml, string delimitersXml, uint fileType, bool useOutlineImages,
            bool doAppend, bool writeImageAsHex, bool excludeImages, bool isPrint, string outputFile, out string taskId)
        {
            TouchSession(sessionId);
            string delimiter = Text(delimitersXml);
            if (delimiter == "")
                delimiter = "\t";
            var items = ReportItems(reportGuid).ToList();
            string text = string.Concat(items.Select(item => (string)item.Attribute("Id") + delimiter + (string)item.Attribute("File") + "\n"));
            string path = Path.Combine(FullPath(m_reportPath), outputFile);
            if (doAppend)
                File.AppendAllText(path, text);
            else
                File.WriteAllText(path, text);
            taskId = NewTask(items.Count.ToString(), path);
        }

        public void StartGetReportURL(string sessionId, string reportGuid, string filtersXml, uint startId, uint endId, uint itemsPerPage, uint zoom,
            out string taskId, out string url)
        {
            TouchSession(sessionId);
            var items = ReportItems(reportGuid).Where(item => (uint)item.Attribute("Id") >= startId && (uint)item.Attribute("Id") <= endId)
                .Take((int)Math.Min(itemsPerPage, int.MaxValue)).ToList();
            var page = new XElement("html", new XElement("body", items.Select(item =>
                new XElement("p", new XAttribute("id", "item" + (string)item.Attribute("Id")), (string)item.Attribute("File")))));
            string path = Path.Combine(FullPath(m_reportPath), reportGuid + "_" + startId + "_" + endId + ".html");
            File.WriteAllText(path, page.ToString());
            url = new Uri(path).AbsoluteUri;
            taskId = NewTask(items.Count.ToString(), path);
        }

        public void GetReportFile(IStream stream, string sessionId, string reportGuid, string taskId, bool isXml)
        {
            TouchSession(sessionId);
            WriteFile(stream, isXml ? ReportPath(reportGuid) : FindTask(taskId).File);
        }

        public void GetReportNavPane(IStream stream, string sessionId, string reportGuid, uint issueId, uint navType, uint parentType, uint docType,
            uint docId, uint groupIndex, uint annotType, uint issueColor, uint autoTagColor, uint quickMarkColor, uint searchHiliteColor,
            bool conflate, bool showIssueNumbering, bool extractImageText)
        {
            TouchSession(sessionId);
            var pane = new XElement("NavPane", ReportItems(reportGuid).Where(item => docId == 0xFFFFFFFF || (uint)item.Attribute("Id") == docId)
                .Select(item => new XElement("Node", item.Attributes())));
            WriteStream(stream, Encoding.UTF8.GetBytes(pane.ToString(SaveOptions.DisableFormatting)));
        }

        public void GetContentExcerpt_35(IStream stream, string sessionId, ref int contentId, string contentType, ref int raw1, ref int raw2,
            ref int raw3, ref int raw4, int dispLoc, int preHighlightId, string reportOptionsXml, bool lineBreaks, bool outlineImage,
            int pageLineNumStyle, bool includeSource, bool isSmartTag, int sliceRepeatCount, out bool isImage, out string caseTitle,
            out string docLevelIssueCitation, out string citation, out string textExcerpt)
        {
            string folder = OpenCaseFolder(sessionId);
            string file = contentId + "." + contentType;
            string text = File.ReadAllText(ExistingFile(Path.Combine(folder, file)));
            raw1 = Math.Min(Math.Max(raw1, 0), text.Length);
            raw2 = Math.Min(Math.Max(raw2, raw1), text.Length);
            textExcerpt = text.Substring(raw1, raw2 - raw1);
            if (!lineBreaks)
                textExcerpt = Regex.Replace(textExcerpt, "\r\n|\r|\n", " ");
            isImage = false;
            caseTitle = "Case " + Path.GetFileName(folder);
            docLevelIssueCitation = "";
            citation = file + " " + raw1 + "-" + raw2;
        }

        // ***********************************************************************
        //  Call these with m_lock held.
        string NewSession(uint userId, uint caseId)
        {
            string sessionId = Guid.NewGuid().ToString("N");
            m_sessions[sessionId] = new Session { UserId = userId, CaseId = caseId, LastUsed = DateTime.UtcNow };
            return sessionId;
        }

        Session GetSession(string sessionId)
        {
            Session session;
            if (sessionId == null || !m_sessions.TryGetValue(sessionId, out session))
                throw new COMException("The session does not exist.", E_SESSION);
            if (DateTime.UtcNow - session.LastUsed > TimeSpan.FromMinutes(kSessionTimeout))
            {
                m_sessions.Remove(sessionId);
                throw new COMException("The session has timed out.", E_SESSION);
            }
            session.LastUsed = DateTime.UtcNow;
            return session;
        }

        // ***********************************************************************
        string NewTask(string result, string file)
        {
            string taskId = Guid.NewGuid().ToString("N");
            lock (m_lock)
                m_tasks[taskId] = new RasTask { Result = result, File = file };
            return taskId;
        }

        RasTask FindTask(string taskId)
        {
            RasTask task;
            lock (m_lock)
                if (taskId == null || !m_tasks.TryGetValue(taskId, out task))
                    throw new ArgumentException("There is no task " + taskId + ".", "taskId");
            return task;
        }

        string OpenCaseFolder(string sessionId)
        {
            lock (m_lock)
            {
                Session session = GetSession(sessionId);
                if (session.CaseId == 0)
                    throw new COMException("No case is open.", E_NOCASE);
                return CaseFolder(session.CaseId);
            }
        }

        static string ExistingFile(string path)
        {
            if (!File.Exists(path))
                throw new COMException("The file " + Path.GetFileName(path) + " does not exist.", E_NOTFOUND);
            return path;
        }

        static byte[] ReadStream(IStream stream)
        {
            var bytes = new MemoryStream();
            var buffer = new byte[65536];
            IntPtr read = Marshal.AllocHGlobal(sizeof(int));
            try
            {
                for (int count; ; bytes.Write(buffer, 0, count))
                {
                    stream.Read(buffer, buffer.Length, read);
                    count = Marshal.ReadInt32(read);
                    if (count == 0)
                        break;
                }
            }
            finally
            {
                Marshal.FreeHGlobal(read);
            }
            return bytes.ToArray();
        }

        static void WriteStream(IStream stream, byte[] bytes)
        {
            stream.Write(bytes, bytes.Length, IntPtr.Zero);
        }

        static void WriteFile(IStream stream, string path)
        {
            WriteStream(stream, File.ReadAllBytes(ExistingFile(path)));
        }

        void Query(string sessionId, bool adminDb, string sql, object id, Action<IDataReader> write)
        {
            string path;
            if (adminDb)
            {
                TouchSession(sessionId);
                Directory.CreateDirectory(FullPath(m_location));
                path = Path.Combine(FullPath(m_location), m_dbName + ".db");
            }
            else
                path = Path.Combine(OpenCaseFolder(sessionId), kCaseDb);
            try
            {
                using (var connection = new SqliteConnection("Data Source=" + path))
                using (var command = new SqliteCommand(sql, connection))
                {
                    connection.Open();
                    if (id != null)
                        command.Parameters.AddWithValue("@id", id);
                    using (var reader = command.ExecuteReader())
                        write(reader);
                }
            }
            catch (SqliteException ex)
            {
                throw new COMException(ex.Message, E_FAIL);
            }
        }

        //  <Rows><Row><column>value</column>...</Row>...</Rows>, or <Rows RecordsAffected="n"/>.
        static void WriteRowsXml(IStream stream, IDataReader reader)
        {
            var text = new StringBuilder();
            using (XmlWriter xml = XmlWriter.Create(text, new XmlWriterSettings { OmitXmlDeclaration = true }))
            {
                xml.WriteStartElement("Rows");
                while (reader.FieldCount > 0 && reader.Read())
                {
                    xml.WriteStartElement("Row");
                    for (int i = 0; i < reader.FieldCount; i++)
                        xml.WriteElementString(XmlConvert.EncodeLocalName(reader.GetName(i)), Convert.ToString(reader.GetValue(i), CultureInfo.InvariantCulture));
                    xml.WriteEndElement();
                }
                int fields = reader.FieldCount;
                reader.Close();
                if (fields == 0)
                    xml.WriteAttributeString("RecordsAffected", reader.RecordsAffected.ToString());
                xml.WriteEndElement();
            }
            WriteStream(stream, Encoding.UTF8.GetBytes(text.ToString()));
        }

        // ***********************************************************************
        //  The words of a text: letters and digits, lower case, without the noise words.
        HashSet<string> Words(string text)
        {
            string noiseWordsFile = m_noiseWordsFile == "" ? "" : FullPath(m_noiseWordsFile);
            var noiseWords = File.Exists(noiseWordsFile) ? File.ReadAllLines(noiseWordsFile).Select(word => word.Trim().ToLowerInvariant()) : new string[0];
            var words = new HashSet<string>(Regex.Matches(text, @"[\p{L}\p{Nd}]+").Cast<Match>().Select(match => match.Value.ToLowerInvariant()));
            words.ExceptWith(noiseWords);
            return words;
        }

        //  The words of each file in the case folder but the database and the index, by file name.
        SortedDictionary<string, HashSet<string>> CaseWords(string folder)
        {
            var files = new SortedDictionary<string, HashSet<string>>(StringComparer.Ordinal);
            foreach (string path in Directory.GetFiles(folder))
            {
                string name = Path.GetFileName(path);
                if (!name.StartsWith(kCaseDb) && name != kIndexFile)
                    files[name] = Words(File.ReadAllText(path));
            }
            return files;
        }

        int BuildIndex(string folder)
        {
            var files = CaseWords(folder);
            var lines = files.SelectMany(file => file.Value.Select(word => new { Word = word, File = file.Key }))
                .GroupBy(entry => entry.Word).OrderBy(group => group.Key, StringComparer.Ordinal)
                .Select(group => group.Key + "\t" + string.Join("\t", group.Select(entry => entry.File)));
            File.WriteAllLines(Path.Combine(folder, kIndexFile), lines);
            return files.Count;
        }

        static string Text(string xml)
        {
            return string.IsNullOrWhiteSpace(xml) ? "" : XElement.Parse(xml, LoadOptions.PreserveWhitespace).Value;
        }

        string ReportPath(string reportGuid)
        {
            return Path.Combine(FullPath(m_reportPath), reportGuid + ".xml");
        }

        IEnumerable<XElement> ReportItems(string reportGuid)
        {
            return XElement.Load(ExistingFile(ReportPath(reportGuid))).Elements("Item");
        }

        // ***********************************************************************
        static string FullPath(string path)
        {
            return Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, path));
        }

        string CaseFolder(uint caseId)
        {
            return Path.Combine(FullPath(m_location), caseId.ToString());
        }
    }
}

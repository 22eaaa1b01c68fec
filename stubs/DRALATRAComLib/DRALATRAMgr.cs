// Stand-in for the DRALATRAMgr COM component, which cannot be had on this machine. It does the
// manager's work plainly here: a repository folder, SQLite files, and sessions and tasks held in
// memory. Only the members that the pages call are here.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace DRALATRAComLib
{
    public class DRALATRAMgr
    {
        const int E_SESSION = unchecked((int)0x80040654);
        const int E_NOCASE = unchecked((int)0x80040655);
        const int E_NOTFOUND = unchecked((int)0x80070002);
        const int E_NOTIMPL = unchecked((int)0x80004001);
        const uint kSessionTimeout = 20;

        class Session
        {
            public uint UserId;
            public uint CaseId;
            public DateTime LastUsed;
        }

        readonly object m_lock = new object();
        readonly Dictionary<string, Session> m_sessions = new Dictionary<string, Session>();
        readonly Dictionary<string, uint> m_userIds = new Dictionary<string, uint>();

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
        //  Members that the file, SQL, and search and report jobs fill.
        public void PutFile(IStream stream, string sessionId, string name, string type, string hash, bool gzip) { throw NotImplemented(); }
        public void GetFile(IStream stream, string sessionId, string name, string type, string hash, bool gzip) { throw NotImplemented(); }
        public void FileExists(string sessionId, string name, string type, out bool exists) { throw NotImplemented(); }
        public void RemoveFile(string sessionId, string name, string type) { throw NotImplemented(); }
        public void CopyContentFiles(string sessionId, bool hasOCR, string primarySrc, string ocrSrc, string primaryDest, string ocrDest, string newGuid) { throw NotImplemented(); }
        public void CleanUpFromCopy(string sessionId, bool hasOCR, string primaryFile, string ocrFile, out string taskId) { throw NotImplemented(); }
        public void CheckGalraNiaTaskProgress(string sessionId, string taskId, out uint percent, out string result) { throw NotImplemented(); }
        public void GetActualContentDirectory(string sessionId, string navId, out string path) { throw NotImplemented(); }
        public void GetAnnotationAttachmentFile(IStream stream, string sessionId, string filePath, string hash) { throw NotImplemented(); }
        public void GetPexFile(IStream stream, string sessionId, string pexFile, string type, string name, string zipCrc) { throw NotImplemented(); }
        public void UpdateOutlineReferencesinFile(string sessionId, int id, string title, string guid, string oldRef, string newRef,
            int oldType, int newType, ref string backupDir, out int count) { throw NotImplemented(); }
        public void SqlCmd(IStream stream, string sessionId, bool adminDb, string sql, string hash) { throw NotImplemented(); }
        public void SqlCmdXml(IStream stream, string sessionId, bool adminDb, string sql, string hash) { throw NotImplemented(); }
        public void GetKeyFacts(IStream stream, string sessionId, int keyFactId) { throw NotImplemented(); }
        public void GetFileAnnotationNav(IStream stream, string sessionId, int fileId, string fileName, string fileType, string extractImageText, bool extract) { throw NotImplemented(); }
        public void GetFileTxExhibitNav(IStream stream, string sessionId, int fileId, string fileName, string fileType, string navType) { throw NotImplemented(); }
        public void BuildSearchIndex(string sessionId, out string taskId) { throw NotImplemented(); }
        public void UpdateSearchIndex(string sessionId, out string result) { throw NotImplemented(); }
        public void GetSearchResultCount(string sessionId, string filtersXml, string reportGuid, out string taskId) { throw NotImplemented(); }
        public void GenerateReport(string sessionId, uint type, string filtersXml, ref string reportGuid, out string taskId) { throw NotImplemented(); }
        public void StartGetReportFile(string sessionId, string reportGuid, string filtersXml, string delimitersXml, uint fileType, bool useOutlineImages,
            bool doAppend, bool writeImageAsHex, bool excludeImages, bool isPrint, string outputFile, out string taskId) { throw NotImplemented(); }
        public void StartGetReportURL(string sessionId, string reportGuid, string filtersXml, uint startId, uint endId, uint itemsPerPage, uint zoom,
            out string taskId, out string url) { throw NotImplemented(); }
        public void GetReportFile(IStream stream, string sessionId, string reportGuid, string taskId, bool isXml) { throw NotImplemented(); }
        public void GetReportNavPane(IStream stream, string sessionId, string reportGuid, uint issueId, uint navType, uint parentType, uint docType,
            uint docId, uint groupIndex, uint annotType, uint issueColor, uint autoTagColor, uint quickMarkColor, uint searchHiliteColor,
            bool conflate, bool showIssueNumbering, bool extractImageText) { throw NotImplemented(); }
        public void GetContentExcerpt_35(IStream stream, string sessionId, ref int contentId, string contentType, ref int raw1, ref int raw2,
            ref int raw3, ref int raw4, int dispLoc, int preHighlightId, string reportOptionsXml, bool lineBreaks, bool outlineImage,
            int pageLineNumStyle, bool includeSource, bool isSmartTag, int sliceRepeatCount, out bool isImage, out string caseTitle,
            out string docLevelIssueCitation, out string citation, out string textExcerpt) { throw NotImplemented(); }

        static Exception NotImplemented()
        {
            return new COMException("not implemented", E_NOTIMPL);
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

/*
 * Runs the site as a child process through start.sh on a free loopback port, then talks to it with
 * blocking HTTP calls. xUnit creates one instance for all classes in the "Site" collection and
 * disposes it after them, so those tests share one server, its databases and its App_Data. The
 * constructor returns once a request gets an answer other than a gateway error. Helpers log in,
 * open random cases and put or get files. Tag and Error pull values out of answers with regular
 * expressions and assert as they go.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;

namespace SelriFen.Tests;

/// <summary>Starts the site with the README's start command on a free port and talks to it as a client does.</summary>
public sealed class Site : IDisposable
{
    /// <summary>
    /// The root is found by walking up from the test binaries' folder to the first one containing
    /// start.sh.
    /// </summary>
    public static readonly string Root = FindRoot();
    public readonly string Url;
    readonly Process m_process;
    readonly StringBuilder m_log = new StringBuilder();
    /// <summary>
    /// The three-minute timeout matches the startup wait below.
    /// </summary>
    readonly HttpClient m_client = new HttpClient { Timeout = TimeSpan.FromMinutes(3) };

    public Site() : this(Root) { }

    /// <summary>Starts the site in this copy of the project; ready at its first answer from the server behind nginx.</summary>
    internal Site(string root)
    {
        // Binding to port 0 lets the system pick a free port; the listener is stopped so start.sh
        // can take that port through PORT.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        Url = "http://127.0.0.1:" + port + "/";
        var start = new ProcessStartInfo("bash", "start.sh") { WorkingDirectory = root, RedirectStandardOutput = true, RedirectStandardError = true };
        start.Environment["PORT"] = port.ToString();
        m_process = Process.Start(start);
        // Output and error lines arrive on other threads, hence the lock; the log is only shown if
        // startup fails.
        m_process.OutputDataReceived += (s, e) => { lock (m_log) m_log.AppendLine(e.Data); };
        m_process.ErrorDataReceived += (s, e) => { lock (m_log) m_log.AppendLine(e.Data); };
        m_process.BeginOutputReadLine();
        m_process.BeginErrorReadLine();
        // Polls every half second. A 502 means the front proxy is up but the server behind it is
        // not, and a refused connection throws HttpRequestException; any other answer means ready.
        for (var watch = Stopwatch.StartNew(); ; Thread.Sleep(500))
        {
            try
            {
                if (Post("locate.aspx", "<Locate/>").Status != 502)
                    return;
            }
            catch (HttpRequestException) { }
            // Startup is abandoned, after killing the process tree, if the script exits or three
            // minutes pass.
            if (m_process.HasExited || watch.Elapsed > TimeSpan.FromMinutes(3))
            {
                Dispose();
                throw new Exception("The site did not start:\n" + m_log);
            }
        }
    }

    static string FindRoot()
    {
        var dir = new DirectoryInfo(AppContext.BaseDirectory);
        while (!File.Exists(Path.Combine(dir.FullName, "start.sh")))
            dir = dir.Parent;
        return dir.FullName;
    }

    public (int Status, string Body) Post(string page, string xml)
    {
        return Send(HttpMethod.Post, page, new StringContent(xml, Encoding.UTF8, "text/xml"));
    }

    public (int Status, string Body) Send(HttpMethod method, string page, HttpContent content = null)
    {
        var answer = SendRaw(method, page, content);
        return ((int)answer.StatusCode, answer.Content.ReadAsStringAsync().Result);
    }

    public HttpResponseMessage SendRaw(HttpMethod method, string page, HttpContent content = null)
    {
        return m_client.SendAsync(new HttpRequestMessage(method, Url + page) { Content = content }).GetAwaiter().GetResult();
    }

    /// <summary>Logs in a new user and returns the SessionID.</summary>
    public string Login(string user = "tester")
    {
        var answer = Post("Login.aspx", "<Login><UserID>" + user + "</UserID><Pwd/><RasID/><RasPwd/><ClientApplication>tests</ClientApplication>"
            + "<AccessToken/><ClientMachine>here</ClientMachine></Login>");
        return Tag(answer.Body, "SessionID");
    }

    /// <summary>Logs in and opens a case of its own; returns the SessionID.</summary>
    public string OpenNewCase()
    {
        return OpenNewCase(out _);
    }

    public string OpenNewCase(out uint caseId)
    {
        string session = Login();
        // A random nonzero case id keeps each test's case database apart from the others on the
        // shared site.
        caseId = (uint)Random.Shared.Next(1, int.MaxValue);
        Assert.Equal("<OpenCaseOK/>", Post("OpenCase.aspx", "<OpenCase><SessionID>" + session + "</SessionID><CaseID>" + caseId + "</CaseID></OpenCase>").Body);
        return session;
    }

    public string PutFile(string session, string name, string type, byte[] bytes, string gzip = "false")
    {
        // The parts are put in the query unescaped, so they must be plain URL-safe text.
        string query = "PutFile.aspx?SessionID=" + session + "&FileName=" + name + "&FileType=" + type + "&GZip=" + gzip;
        return Send(HttpMethod.Post, query, new ByteArrayContent(bytes)).Body;
    }

    public HttpResponseMessage GetFile(string session, string name, string type, string gzip = "false")
    {
        string xml = "<GetFile><SessionID>" + session + "</SessionID><File Type=\"" + type + "\" GZip=\"" + gzip + "\">" + name + "</File></GetFile>";
        return SendRaw(HttpMethod.Post, "GetFile.aspx", new StringContent(xml, Encoding.UTF8, "text/xml"));
    }

    public static string Tag(string xml, string tag)
    {
        // Takes the first element of that name written without attributes. The lazy match stops at
        // its first closing tag, and Singleline lets the value span newlines.
        var match = Regex.Match(xml, "<" + tag + ">(.*?)</" + tag + ">", RegexOptions.Singleline);
        Assert.True(match.Success, "no <" + tag + "> in " + xml);
        return match.Groups[1].Value;
    }

    /// <summary>Asserts that the answer is an Error with this number and returns its text.</summary>
    public static string Error((int Status, string Body) answer, string number)
    {
        // The site signals errors with status 299. The greedy match captures everything up to the
        // last closing Error tag.
        Assert.Equal(299, answer.Status);
        var match = Regex.Match(answer.Body, "<Error Number=\"" + number + "\">(.*)</Error>", RegexOptions.Singleline);
        Assert.True(match.Success, "not error " + number + ": " + answer.Body);
        return match.Groups[1].Value;
    }

    public void Dispose()
    {
        // Kill(true) stops the whole process tree started by the script, not only bash.
        if (!m_process.HasExited)
            m_process.Kill(true);
        m_process.WaitForExit();
    }
}

/// <summary>
/// Binds the "Site" collection name to one shared Site fixture.
/// </summary>
[CollectionDefinition("Site")]
public class SiteCollection : ICollectionFixture<Site> { }

/*
 * Checks sessions, case state and request validation on the running site. The local Post builds
 * the request's root element from the page name, so FindSession.aspx gets a FindSession root
 * holding the SessionID and any extra inner markup. Failures arrive as status 299 with a numbered
 * Error element, which Site.Error checks. Malformed, missing or invalid tags give 1600, an empty
 * user id gives 87, and a logged-out session gives 1620.
 */
using System.Diagnostics;
using Xunit;

namespace SelriFen.Tests;

[Collection("Site")]
public class SessionTests
{
    readonly Site m_site;

    public SessionTests(Site site)
    {
        m_site = site;
    }

    (int Status, string Body) Post(string page, string sessionId, string inner = "")
    {
        // Only the ".aspx" suffix is cut, so the root keeps the page name's exact letter case.
        string root = page.Replace(".aspx", "");
        return m_site.Post(page, "<" + root + "><SessionID>" + sessionId + "</SessionID>" + inner + "</" + root + ">");
    }

    [Fact]
    public void LocateAnswersTheConfiguredRepository()
    {
        var answer = m_site.Post("locate.aspx", "<Locate/>");
        Assert.Equal("App_Data/Repository", Site.Tag(answer.Body, "RepositoryLocation"));
        Assert.Equal("Admin", Site.Tag(answer.Body, "RepositoryName"));
        Assert.Equal("5.0", Site.Tag(answer.Body, "RepositoryVersion"));
    }

    [Fact]
    public void LoginGivesASessionThatFindSessionKnows()
    {
        var answer = m_site.Post("Login.aspx", "<Login><UserID>ann</UserID><Pwd>x</Pwd><RasID/><RasPwd/><ClientApplication>a</ClientApplication>"
            + "<AccessToken/><ClientMachine>m</ClientMachine></Login>");
        // The site reports a 20-minute session timeout.
        Assert.Equal("20", Site.Tag(answer.Body, "SessionTimeout"));
        var found = Post("FindSession.aspx", Site.Tag(answer.Body, "SessionID"));
        // A fresh login has a user but no case yet, which shows as CaseId 0.
        Assert.NotEqual("0", Site.Tag(found.Body, "UserId"));
        Assert.Equal("0", Site.Tag(found.Body, "CaseId"));
    }

    [Fact]
    public void OpenCaseAndCloseCaseSetTheSessionsCase()
    {
        string session = m_site.Login();
        // Opening case 42 sets the session's case, and closing resets it to 0.
        Assert.Equal("<OpenCaseOK/>", Post("OpenCase.aspx", session, "<CaseID>42</CaseID>").Body);
        Assert.Equal("42", Site.Tag(Post("FindSession.aspx", session).Body, "CaseId"));
        Assert.Equal("<CloseCaseOK/>", Post("CloseCase.aspx", session).Body);
        Assert.Equal("0", Site.Tag(Post("FindSession.aspx", session).Body, "CaseId"));
    }

    [Fact]
    public void LoginUsingSessionIdGivesANewSessionForTheSameUserAndCase()
    {
        string session = m_site.OpenNewCase();
        // This is posted directly because its root, LoginUsingSessionID, differs in case from the
        // page name that Post would copy.
        var answer = m_site.Post("LoginUsingSessionId.aspx", "<LoginUsingSessionID><SessionID>" + session + "</SessionID>"
            + "<RasID/><RasPwd/><ClientApplication/><AccessToken/><ClientMachine/></LoginUsingSessionID>");
        string newSession = Site.Tag(answer.Body, "SessionID");
        Assert.NotEqual(session, newSession);
        // The two FindSession answers must match in full, which means the same user and case on
        // both sessions.
        Assert.Equal(Post("FindSession.aspx", session).Body, Post("FindSession.aspx", newSession).Body);
    }

    [Fact]
    public void TouchSessionKeepsALiveSession()
    {
        Assert.Equal("<TouchSessionOK></TouchSessionOK>", Post("TouchSession.aspx", m_site.Login()).Body);
    }

    [Fact]
    public void LogoutEndsTheSession()
    {
        string session = m_site.Login();
        Assert.Equal("<LogoutOK/>", Post("Logout.aspx", session).Body);
        // After logout the session id is unknown, so touching it gives 1620.
        Site.Error(Post("TouchSession.aspx", session), "1620");
    }

    [Fact]
    public void DefaultShowsItsForm()
    {
        var answer = m_site.Send(HttpMethod.Get, "Default.aspx");
        Assert.Equal(200, answer.Status);
        Assert.Contains("id=\"form1\"", answer.Body);
    }

    [Fact]
    public void ASettingThatCannotBeReadFailsEveryPageWithItsError()
    {
        string root = Directory.CreateTempSubdirectory().FullName;
        // Copies the project to a temporary folder, dropping build outputs and App_Data so the
        // copy builds and starts from nothing.
        var copy = new ProcessStartInfo("bash", "-c \"cp -r start.sh conf src stubs '" + root + "' && cd '" + root + "' && chmod 755 . && rm -rf src/bin src/obj src/App_Data stubs/*/bin stubs/*/obj\"") { WorkingDirectory = Site.Root };
        Process.Start(copy).WaitForExit();
        string config = Path.Combine(root, "src", "Web.config");
        // Turns a setting that the code reads as a number into "yes", so reading it fails with a
        // FormatException.
        File.WriteAllText(config, File.ReadAllText(config).Replace("\"NavPaneShouldExtractTextForImages\" value=\"1\"", "\"NavPaneShouldExtractTextForImages\" value=\"yes\""));
        // Disposing stops the second site before its folder is deleted.
        using (var site = new Site(root))
        {
            var answer = site.Post("locate.aspx", "<Locate/>");
            // The failure surfaces as status 500 whose body names the exception, not as a 299
            // error.
            Assert.Equal(500, answer.Status);
            Assert.Contains("FormatException", answer.Body);
        }
        Directory.Delete(root, true);
    }

    [Fact]
    public void ABodyWithADocumentTypeIsAParseError()
    {
        Site.Error(m_site.Post("locate.aspx", "<!DOCTYPE Locate><Locate/>"), "1600");
    }

    [Fact]
    public void AGetIsForbidden()
    {
        // Login answers a GET with 403, while Default.aspx answers GET with its form.
        Assert.Equal(403, m_site.Send(HttpMethod.Get, "Login.aspx").Status);
    }

    [Fact]
    public void AMissingSessionIdTagIsAParseError()
    {
        Site.Error(m_site.Post("FindSession.aspx", "<FindSession></FindSession>"), "1600");
    }

    [Fact]
    public void AnEmptyUserIdIsABadArgument()
    {
        Site.Error(m_site.Post("Login.aspx", "<Login><UserID></UserID><Pwd/><RasID/><RasPwd/><ClientApplication/><AccessToken/><ClientMachine/></Login>"), "87");
    }

    [Fact]
    public void CaseIdZeroIsAParseError()
    {
        // Case id 0 is refused; Site.OpenNewCase never picks it.
        Site.Error(Post("OpenCase.aspx", m_site.Login(), "<CaseID>0</CaseID>"), "1600");
    }
}

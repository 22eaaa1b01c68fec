/*
 * Exercises the site's search and report pages through the shared Site fixture. Most tests build a
 * fresh case holding three small text files, then post XML requests. Pages that run as tasks
 * answer with a task id. TaskResult asks CheckGalraNiaTaskProgress about it once, requires it to
 * be finished, and returns the progress string as the task's result. Generate pairs GenerateReport
 * with that check, so tests that later read files, pages or nav panes of a report must first
 * generate it under the same guid.
 */
using System.Text;
using System.Xml.Linq;
using Xunit;

namespace SelriFen.Tests;

[Collection("Site")]
public class ReportTests
{
    readonly Site m_site;

    public ReportTests(Site site)
    {
        m_site = site;
    }

    /// <summary>
    /// Wraps inner XML so the site receives it as the text of the outer element instead of child
    /// elements; the wrapped string must not itself contain "]]&gt;".
    /// </summary>
    static string Cdata(string xml)
    {
        return "<![CDATA[" + xml + "]]>";
    }

    /// <summary>A new case holding a.txt, b.txt and c.txt.</summary>
    string CaseWithFiles()
    {
        // The words are chosen for the searches below: a.txt holds alpha and beta (with
        // punctuation), b.txt holds them in other letter case on two lines, and c.txt holds alpha,
        // delta and "the" but no beta.
        string session = m_site.OpenNewCase();
        m_site.PutFile(session, "a", "txt", Encoding.UTF8.GetBytes("Alpha beta, gamma."));
        m_site.PutFile(session, "b", "txt", Encoding.UTF8.GetBytes("alpha\nBETA"));
        m_site.PutFile(session, "c", "txt", Encoding.UTF8.GetBytes("alpha delta the"));
        return session;
    }

    string TaskResult(string session, string answer)
    {
        // The answer must carry a TaskID element, because Site.Tag asserts that the tag is
        // present.
        var progress = m_site.Post("CheckGalraNiaTaskProgress.aspx", "<CheckGalraNiaTaskProgress><SessionID>" + session + "</SessionID><TaskID>"
            + Site.Tag(answer, "TaskID") + "</TaskID></CheckGalraNiaTaskProgress>");
        // The progress is read once with no retry, so the task must already be done when this
        // request arrives.
        Assert.Equal("100", Site.Tag(progress.Body, "ProgressPercent"));
        return Site.Tag(progress.Body, "ProgressString");
    }

    (int Status, string Body) SearchCount(string session, string words)
    {
        // Search words go inside a Text filter, and the report guid is left empty.
        return m_site.Post("GetSearchCount.aspx", "<GetSearchCount><SessionID>" + session + "</SessionID><ReportGuid/><OptionsFiltersXML>"
            + Cdata("<Filters><Text>" + words + "</Text></Filters>") + "</OptionsFiltersXML></GetSearchCount>");
    }

    string Generate(string session, string reportGuid, string words)
    {
        // Unlike SearchCount, words is raw filter markup placed directly under Filters, so callers
        // pass "<Text>…</Text>" or an empty string for no filter.
        var answer = m_site.Post("GenerateReport.aspx", "<GenerateReport><SessionID>" + session + "</SessionID><ReportType>1</ReportType><ReportGuid>"
            + reportGuid + "</ReportGuid><OptionsFiltersXML>" + Cdata("<Filters>" + words + "</Filters>") + "</OptionsFiltersXML></GenerateReport>");
        return TaskResult(session, answer.Body);
    }

    [Fact]
    public void SearchCountsTheFilesHoldingAllTheWords()
    {
        string session = CaseWithFiles();
        var built = m_site.Post("BuildSearchIndex.aspx", "<BuildSearchIndex><SessionID>" + session + "</SessionID></BuildSearchIndex>");
        // BuildSearchIndex puts its task id in a BuildSearchIndexOK element, so it is renamed to
        // TaskID for TaskResult; the result 3 is the number of files put.
        Assert.Equal("3", TaskResult(session, built.Body.Replace("BuildSearchIndexOK", "TaskID")));
        // a.txt and b.txt hold both words and c.txt lacks beta, so the count is 2 despite the
        // query's upper case.
        Assert.Equal("2", TaskResult(session, SearchCount(session, "ALPHA beta").Body));
        // The test expects 3 even though only c.txt contains "the".
        Assert.Equal("3", TaskResult(session, SearchCount(session, "alpha the").Body));
    }

    [Fact]
    public void UpdateSearchIndexCountsTheCaseFiles()
    {
        string session = CaseWithFiles();
        // A table added to the case database must leave the expected count at 3, the number of
        // files.
        m_site.Post("SqlCmd.aspx", "<SqlCmd><SessionID>" + session + "</SessionID><Sql>CREATE TABLE T (Id INTEGER)</Sql><Hash/></SqlCmd>");
        var answer = m_site.Post("UpdateSearchIndex.aspx", "<UpdateSearchIndex><SessionID>" + session + "</SessionID></UpdateSearchIndex>");
        // This page answers directly with the count, not with a task id.
        Assert.Equal("<UpdateSearchIndexOK>3</UpdateSearchIndexOK>", answer.Body);
    }

    [Fact]
    public void GenerateReportWithAnEmptyGuidWritesANewReport()
    {
        string session = CaseWithFiles();
        // Other tests share the same site and folder, so a snapshot of the report files taken
        // before the run isolates the one new file; the folder may not exist yet.
        string reports = Path.Combine(Site.Root, "src", "App_Data", "Reports");
        var before = Directory.Exists(reports) ? Directory.GetFiles(reports, "*.xml") : new string[0];
        Assert.Equal("2", Generate(session, "", "<Text>beta</Text>"));
        string report = Assert.Single(Directory.GetFiles(reports, "*.xml").Except(before));
        var items = XElement.Load(report).Elements("Item").Select(item => (string)item.Attribute("Id") + " " + (string)item.Attribute("File"));
        // Items are numbered from 1: beta matches a.txt and b.txt, so they become ids 1 and 2.
        Assert.Equal(new[] { "1 a.txt", "2 b.txt" }, items);
    }

    [Fact]
    public void AReportFileIsWrittenWithItsDelimiterAndGotBack()
    {
        // A fresh 32-digit guid without hyphens gives each test its own report.
        string session = CaseWithFiles(), guid = Guid.NewGuid().ToString("N");
        // An empty filter keeps all three files.
        Assert.Equal("3", Generate(session, guid, ""));
        var started = m_site.Post("StartGetReportFile.aspx", "<StartGetReportFile><SessionID>" + session + "</SessionID><ReportGuid>" + guid + "</ReportGuid>"
            + "<OptionsFiltersXML/><ReportDelimitersXML>" + Cdata("<Delimiters>, </Delimiters>") + "</ReportDelimitersXML><FileType>1</FileType>"
            + "<UseOutlineImagesFlag>0</UseOutlineImagesFlag><WriteImageAsHex>0</WriteImageAsHex><ExcludeImages>0</ExcludeImages><IsPrint>0</IsPrint>"
            + "<OutPutFile>" + guid + ".txt</OutPutFile></StartGetReportFile>");
        // Writing the file is a task too, and its result is the number of items written.
        Assert.Equal("3", TaskResult(session, started.Body));
        // Both fetches reuse the writing task's id. IsXML 0 gives the delimited text, and IsXML 1
        // gives XML whose root carries the report guid.
        string Get(string isXml) => m_site.Post("GetReportFile.aspx", "<GetReportFile><SessionID>" + session + "</SessionID><ReportGuid>" + guid + "</ReportGuid>"
            + "<TaskID>" + Site.Tag(started.Body, "TaskID") + "</TaskID><IsXML>" + isXml + "</IsXML></GetReportFile>").Body;
        // Each line is an item id, the delimiter ", " and the file name, in item order.
        Assert.Equal("1, a.txt\n2, b.txt\n3, c.txt\n", Get("0"));
        Assert.Equal(guid, (string)XElement.Parse(Get("1")).Attribute("Guid"));
    }

    string ReportUrl(string session, string guid, string inner)
    {
        return "<StartGetReportURL><SessionID>" + session + "</SessionID><ReportGuid>" + guid + "</ReportGuid><OptionsFiltersXML/>" + inner + "</StartGetReportURL>";
    }

    [Fact]
    public void AReportPageHoldsTheItemsFromStartToEnd()
    {
        string session = CaseWithFiles(), guid = Guid.NewGuid().ToString("N");
        Generate(session, guid, "");
        // StartId 2 and EndId 3 select items 2 and 3, which are b.txt and c.txt, so the result is
        // 2 and a.txt is absent.
        var answer = m_site.Post("StartGetReportURL.aspx", ReportUrl(session, guid, "<StartId>2</StartId><EndId>3</EndId><ItemsPerPage>10</ItemsPerPage><ZoomFactor>100</ZoomFactor>"));
        Assert.Equal("2", TaskResult(session, answer.Body));
        // The page is read from disk at the URL's local path, so that path must exist in the test
        // process's file system.
        string page = File.ReadAllText(new Uri(Site.Tag(answer.Body, "URL")).LocalPath);
        Assert.DoesNotContain("a.txt", page);
        Assert.Contains("b.txt", page);
        Assert.Contains("c.txt", page);
    }

    [Fact]
    public void StartGetReportUrlRefusesAMissingOrNonIntegerTag()
    {
        string session = m_site.Login();
        // The first request lacks ZoomFactor; the second has a non-integer StartId. Both give
        // error 1600.
        Site.Error(m_site.Post("StartGetReportURL.aspx", ReportUrl(session, "g", "<StartId>1</StartId><EndId>3</EndId><ItemsPerPage>10</ItemsPerPage>")), "1600");
        Site.Error(m_site.Post("StartGetReportURL.aspx", ReportUrl(session, "g", "<StartId>x</StartId><EndId>3</EndId><ItemsPerPage>10</ItemsPerPage><ZoomFactor>1</ZoomFactor>")), "1600");
    }

    [Fact]
    public void StartGetReportFileRefusesAMissingOrNonIntegerTag()
    {
        string start = "<StartGetReportFile><SessionID>" + m_site.Login() + "</SessionID><ReportGuid>g</ReportGuid><OptionsFiltersXML/><ReportDelimitersXML/>";
        // The first request lacks FileType; the next gives "no" for UseOutlineImagesFlag.
        Site.Error(m_site.Post("StartGetReportFile.aspx", start + "<UseOutlineImagesFlag>0</UseOutlineImagesFlag></StartGetReportFile>"), "1600");
        Site.Error(m_site.Post("StartGetReportFile.aspx", start + "<FileType>1</FileType><UseOutlineImagesFlag>no</UseOutlineImagesFlag></StartGetReportFile>"), "1600");
    }

    [Fact]
    public void GetReportNavPaneShowsTheAskedDocument()
    {
        string session = CaseWithFiles(), guid = Guid.NewGuid().ToString("N");
        Generate(session, guid, "");
        var answer = m_site.Post("GetReportNavPane.aspx", "<GetReportNavPane><SessionID>" + session + "</SessionID><ReportGuid>" + guid + "</ReportGuid>"
            + "<IssueId>0</IssueId><ReportNavType>0</ReportNavType><DocumentType>0</DocumentType><DocID>2</DocID><GroupIndex>0</GroupIndex><AnnotType>0</AnnotType>"
            + "<ParentType>0</ParentType><ShowIssueNumbering>0</ShowIssueNumbering><Colors Issue=\"1\" AutoTag=\"2\" QuickMark=\"3\"/><ConflateFlag>0</ConflateFlag>"
            + "</GetReportNavPane>");
        // DocID 2 asks for the second item, so the only node names b.txt.
        var nodes = XElement.Parse(answer.Body).Elements("Node").Select(node => (string)node.Attribute("File"));
        Assert.Equal(new[] { "b.txt" }, nodes);
    }

    [Fact]
    public void GetContentExcerptTakesTheTextBetweenTwoLocations()
    {
        string session = m_site.OpenNewCase();
        // "line one\nline two" is 17 characters. Offset 5 is where "one" starts, and Raw2 99 lies
        // past the end.
        m_site.PutFile(session, "12", "txt", Encoding.UTF8.GetBytes("line one\nline two"));
        var answer = m_site.Post("GetContentExcerpt.aspx", "<GetContentExcerpt><SessionID>" + session + "</SessionID><File Type=\"txt\">12</File>"
            + "<Loc Raw1=\"5\" Raw2=\"99\" Raw3=\"0\" Raw4=\"0\" DispLoc=\"0\"/><AnnotID>0</AnnotID><LineBreaks>0</LineBreaks><Outline>0</Outline>"
            + "<ReportOptionsXML/><PageLineNumStyle>0</PageLineNumStyle><IncludeSource>0</IncludeSource><IsSmartTag>0</IsSmartTag></GetContentExcerpt>");
        var excerpt = XElement.Parse(answer.Body);
        // With LineBreaks 0, the newline comes back as a space.
        Assert.Equal("one line two", (string)excerpt.Element("TextExcerpt"));
        // The end location is clamped from 99 to the text length, 17, which the citation repeats
        // as the range 5-17.
        Assert.Equal("17", (string)excerpt.Element("Loc").Attribute("Raw2"));
        Assert.Equal("12.txt 5-17", (string)excerpt.Element("Citation"));
    }

    [Fact]
    public void SearchBeforeAnyIndexIsAnError()
    {
        // No index was built for this fresh case, so the search fails with a DEVERROR whose text
        // says so.
        Assert.Contains("not been built", Site.Error(SearchCount(CaseWithFiles(), "alpha"), "DEVERROR"));
    }
}

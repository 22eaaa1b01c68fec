/*
 * Checks the SQL pages against a case database and the shared admin database, through a helper
 * that always posts a Query root with the statement in CDATA. The extra markup defaults to an
 * empty Hash element, without which the request fails with 1600; an AdminDB element selects the
 * admin database. SqlCmd answers affected-row counts or tab-separated rows, and SqlCmdXml answers
 * XML. SQLite failures come back as error 16389 with the library's message. The nav and key-fact
 * pages read seeded tables by id.
 */
using System.Xml.Linq;
using Xunit;

namespace SelriFen.Tests;

[Collection("Site")]
public class SqlTests
{
    readonly Site m_site;

    public SqlTests(Site site)
    {
        m_site = site;
    }

    (int Status, string Body) Sql(string page, string session, string sql, string extra = "<Hash/>")
    {
        return m_site.Post(page, "<Query><SessionID>" + session + "</SessionID>" + extra + "<Sql><![CDATA[" + sql + "]]></Sql></Query>");
    }

    [Fact]
    public void SqlCmdAnswersTextRows()
    {
        string session = m_site.OpenNewCase();
        // CREATE affects no rows, so it answers 0; the two-row INSERT answers 2.
        Assert.Equal("0", Sql("SqlCmd.aspx", session, "CREATE TABLE People (Id INTEGER, Name TEXT)").Body);
        Assert.Equal("2", Sql("SqlCmd.aspx", session, "INSERT INTO People VALUES (1, 'Ann'), (2, 'Bo & Co')").Body);
        // The first line holds the column names. Values are tab-separated, each row ends with a
        // newline, and the ampersand comes back unescaped in this text answer.
        Assert.Equal("Id\tName\n1\tAnn\n2\tBo & Co\n", Sql("SqlCmd.aspx", session, "SELECT * FROM People ORDER BY Id").Body);
    }

    [Fact]
    public void SqlCmdXmlAnswersXmlRows()
    {
        string session = m_site.OpenNewCase();
        Sql("SqlCmd.aspx", session, "CREATE TABLE People (Id INTEGER, Name TEXT)");
        var changed = XElement.Parse(Sql("SqlCmdXml.aspx", session, "INSERT INTO People VALUES (1, 'Ann'), (2, 'Bo & Co')").Body);
        Assert.Equal("2", (string)changed.Attribute("RecordsAffected"));
        var rows = XElement.Parse(Sql("SqlCmdXml.aspx", session, "SELECT Name FROM People ORDER BY Id").Body);
        // Row elements are named after the selected columns, and XML escaping round-trips "Bo &
        // Co".
        Assert.Equal(new[] { "Ann", "Bo & Co" }, rows.Elements("Row").Select(row => (string)row.Element("Name")));
    }

    [Fact]
    public void AdminDbIsAnotherDatabase()
    {
        string session = m_site.OpenNewCase();
        // A guid-based name avoids clashes, since the admin database outlives this test.
        string table = "T" + Guid.NewGuid().ToString("N");
        Sql("SqlCmd.aspx", session, "CREATE TABLE " + table + " (Id INTEGER)", "<AdminDB/><Hash/>");
        // Another login sees the empty table in the admin database, so only the header line "Id\n"
        // comes back; the first session's case database lacks it.
        Assert.Equal("Id\n", Sql("SqlCmd.aspx", m_site.Login(), "SELECT * FROM " + table, "<AdminDB/><Hash/>").Body);
        Assert.Contains("no such table", Site.Error(Sql("SqlCmd.aspx", session, "SELECT * FROM " + table), "16389"));
    }

    void Seed(string session, string table, string idColumn)
    {
        Sql("SqlCmd.aspx", session, "CREATE TABLE " + table + " (" + idColumn + " INTEGER, Text TEXT)");
        // Id 5 appears twice, so the pages must return every matching row, in insertion order for
        // the Annotations case below.
        Sql("SqlCmd.aspx", session, "INSERT INTO " + table + " VALUES (5, 'five'), (6, 'six'), (5, 'cinq')");
    }

    static string[] Texts(string xml)
    {
        return XElement.Parse(xml).Elements("Row").Select(row => (string)row.Element("Text")).ToArray();
    }

    [Fact]
    public void GetKeyFactsReadsTheAskedKeyFact()
    {
        string session = m_site.OpenNewCase();
        Seed(session, "KeyFacts", "KeyFactID");
        var answer = m_site.Post("GetKeyFacts.aspx", "<GetKeyFacts><SessionID>" + session + "</SessionID><KeyFactID>6</KeyFactID></GetKeyFacts>");
        // Only the row with id 6 matches.
        Assert.Equal(new[] { "six" }, Texts(answer.Body));
    }

    [Fact]
    public void GetFileAnnotationNavReadsTheFilesAnnotations()
    {
        string session = m_site.OpenNewCase();
        Seed(session, "Annotations", "FileID");
        var answer = m_site.Post("GetFileAnnotationNav.aspx", "<Nav><SessionID>" + session + "</SessionID><File Type=\"pdf\" ID=\"5\">doc</File></Nav>");
        // Both rows with FileID 5 come back, in insertion order.
        Assert.Equal(new[] { "five", "cinq" }, Texts(answer.Body));
    }

    [Fact]
    public void GetFileTxExhibitNavReadsTheFilesExhibits()
    {
        string session = m_site.OpenNewCase();
        Seed(session, "Exhibits", "FileID");
        var answer = m_site.Post("GetFileTxExhibitNav.aspx", "<Nav><SessionID>" + session + "</SessionID><File Type=\"pdf\" ID=\"6\">doc</File></Nav>");
        Assert.Equal(new[] { "six" }, Texts(answer.Body));
    }

    [Fact]
    public void SqlThatSqliteRejectsAnswersItsMessage()
    {
        Assert.Contains("syntax error", Site.Error(Sql("SqlCmdXml.aspx", m_site.OpenNewCase(), "SELEKT 1"), "16389"));
    }

    [Fact]
    public void SqlWithoutHashIsAParseError()
    {
        Site.Error(Sql("SqlCmd.aspx", m_site.OpenNewCase(), "SELECT 1", ""), "1600");
    }

    [Fact]
    public void GetFileAnnotationNavRefusesADotInTheName()
    {
        // A dot in the file name is refused with 1600.
        var answer = m_site.Post("GetFileAnnotationNav.aspx", "<Nav><SessionID>" + m_site.OpenNewCase() + "</SessionID><File Type=\"pdf\" ID=\"5\">doc.pdf</File></Nav>");
        Site.Error(answer, "1600");
    }
}

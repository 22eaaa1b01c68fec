/*
 * Drives the site's file pages end to end through the shared Site fixture. The tests cover an
 * upload and download round trip, gzip in both directions, existence checks and removal, copy
 * followed by a cleanup task, and the case's content directory. They also fetch attachments and
 * post exhibit files, replace outline references, and check error codes. Each test opens its own
 * case or session, so the files one test writes do not collide with another's.
 */
using System.IO.Compression;
using System.Text;
using Xunit;

namespace SelriFen.Tests;

/// <summary>
/// Puts the class in the xUnit collection named Site. Its tests do not run in parallel with the
/// other tests of that collection, and xUnit supplies the Site instance taken by the constructor.
/// </summary>
[Collection("Site")]
public class FileTests
{
    readonly Site m_site;

    public FileTests(Site site)
    {
        m_site = site;
    }

    /// <summary>
    /// Random content makes sure a round trip cannot pass by returning fixed or zeroed bytes.
    /// </summary>
    static byte[] SomeBytes(int count)
    {
        var bytes = new byte[count];
        Random.Shared.NextBytes(bytes);
        return bytes;
    }

    /// <summary>
    /// Asserts status 200 before reading the body, so a failed fetch fails on the status and not on
    /// a confusing byte comparison.
    /// </summary>
    byte[] Get(string session, string name, string type)
    {
        var answer = m_site.GetFile(session, name, type);
        Assert.Equal(200, (int)answer.StatusCode);
        return answer.Content.ReadAsByteArrayAsync().Result;
    }

    /// <summary>
    /// Returns the whole response body, which the callers compare as an exact XML string.
    /// </summary>
    string Exists(string session, string name, string type)
    {
        return m_site.Post("FileExists.aspx", "<FileExists><SessionID>" + session + "</SessionID><File Type=\"" + type + "\">" + name + "</File></FileExists>").Body;
    }

    [Fact]
    public void AFilePutIsGotBackByteForByte()
    {
        string session = m_site.OpenNewCase();
        // 200000 bytes spans several of the manager's 65536-byte read buffers: 3 × 65536 = 196608,
        // leaving 3392 for a fourth read, then a read of 0 ends the upload.
        byte[] bytes = SomeBytes(200000);
        Assert.Equal("<FileUploadOK/>", m_site.PutFile(session, "doc1", "bin", bytes));
        Assert.Equal(bytes, Get(session, "doc1", "bin"));
    }

    [Fact]
    public void GZipIsUnpackedOnPutAndPackedOnGet()
    {
        string session = m_site.OpenNewCase();
        // "gzip me please " is 15 characters, so the payload is 15000 highly repetitive bytes that
        // compress well.
        byte[] bytes = Encoding.UTF8.GetBytes(string.Concat(Enumerable.Repeat("gzip me please ", 1000)));
        var packed = new MemoryStream();
        // The using block must end before packed.ToArray so the gzip trailer gets written.
        // leaveOpen true keeps packed open after the GZipStream is disposed.
        using (var gzip = new GZipStream(packed, CompressionMode.Compress, true))
            gzip.Write(bytes);
        // The extra "TRUE" marks the upload as gzip. The next line then proves that the stored
        // file holds the unpacked bytes.
        Assert.Equal("<FileUploadOK/>", m_site.PutFile(session, "packed", "txt", packed.ToArray(), "TRUE"));
        Assert.Equal(bytes, Get(session, "packed", "txt"));

        // Asking for gzip must add gzip to Content-Encoding. The test unpacks the body itself and
        // compares the result with the original text.
        var answer = m_site.GetFile(session, "packed", "txt", "true");
        Assert.Contains("gzip", answer.Content.Headers.ContentEncoding);
        var unpacked = new MemoryStream();
        using (var gzip = new GZipStream(answer.Content.ReadAsStream(), CompressionMode.Decompress))
            gzip.CopyTo(unpacked);
        Assert.Equal(bytes, unpacked.ToArray());
    }

    [Fact]
    public void FileExistsUntilRemoveFile()
    {
        string session = m_site.OpenNewCase();
        m_site.PutFile(session, "gone", "txt", SomeBytes(10));
        Assert.Equal("<FileExistsOK>True</FileExistsOK>", Exists(session, "gone", "txt"));
        Assert.Equal("<RemoveFileOK/>", m_site.Post("RemoveFile.aspx", "<RemoveFile><SessionID>" + session + "</SessionID><File Type=\"txt\">gone</File></RemoveFile>").Body);
        Assert.Equal("<FileExistsOK>False</FileExistsOK>", Exists(session, "gone", "txt"));
    }

    [Fact]
    public void CopyThenCleanUpTheSourceAsATask()
    {
        string session = m_site.OpenNewCase();
        byte[] bytes = SomeBytes(1000);
        m_site.PutFile(session, "source", "pdf", bytes);
        // HasOCR 0 means only the primary file is copied. The file names here carry their
        // extensions, unlike the name and type pair that PutFile takes.
        var copied = m_site.Post("CopyContentFiles.aspx", "<CopyContentFiles><SessionID>" + session + "</SessionID><HasOCR>0</HasOCR>"
            + "<PrimarySourceFile>source.pdf</PrimarySourceFile><PrimaryDestFile>copy.pdf</PrimaryDestFile><NewGuid>g</NewGuid></CopyContentFiles>");
        Assert.Equal("<CopyContentFilesOk>true</CopyContentFilesOk>", copied.Body);
        Assert.Equal(bytes, Get(session, "copy", "pdf"));

        var cleaned = m_site.Post("CleanUpFromCopy.aspx", "<CleanUpFromCopy><SessionID>" + session + "</SessionID><HasOCR>0</HasOCR>"
            + "<PrimaryFile>source.pdf</PrimaryFile></CleanUpFromCopy>");
        // The cleanup answers with a task id. The task has already finished, so progress is 100,
        // and its result lists the deleted file names joined by semicolons.
        string taskId = Site.Tag(cleaned.Body, "CleanUpFromCopyOk");
        var progress = m_site.Post("CheckGalraNiaTaskProgress.aspx", "<CheckGalraNiaTaskProgress><SessionID>" + session + "</SessionID><TaskID>" + taskId + "</TaskID></CheckGalraNiaTaskProgress>");
        Assert.Equal("100", Site.Tag(progress.Body, "ProgressPercent"));
        Assert.Contains("source.pdf", Site.Tag(progress.Body, "ProgressString"));
        Assert.Equal("<FileExistsOK>False</FileExistsOK>", Exists(session, "source", "pdf"));
    }

    [Fact]
    public void GetActualContentDirectoryIsInTheCaseFolder()
    {
        string session = m_site.OpenNewCase(out uint caseId);
        var answer = m_site.Post("GetActualContentDirectory.aspx", "<GetActualContentDirectory><SessionID>" + session + "</SessionID><navId>nav7</navId></GetActualContentDirectory>");
        // The test expects the repository to resolve to src/App_Data/Repository under Site.Root,
        // with the case id and then the navId beneath it.
        string expected = Path.Combine(Site.Root, "src", "App_Data", "Repository", caseId.ToString(), "nav7");
        Assert.Equal(expected, Site.Tag(answer.Body, "GetActualContentDirectoryOk"));
    }

    [Fact]
    public void AnAttachmentAndAPostExhibitFileAreGotBack()
    {
        string session = m_site.OpenNewCase();
        byte[] attachment = SomeBytes(3000), exhibit = SomeBytes(4000);
        m_site.PutFile(session, "note", "att", attachment);
        m_site.PutFile(session, "pex1", "xml", exhibit);
        // These pages answer with the file's bytes and not an XML body, so the raw response
        // content is compared.
        var answer = m_site.SendRaw(HttpMethod.Post, "GetFileAnnotAttachment.aspx",
            new StringContent("<GetFileAnnotAttachment><SessionID>" + session + "</SessionID><FilePath>note.att</FilePath><Hash/></GetFileAnnotAttachment>"));
        Assert.Equal(attachment, answer.Content.ReadAsByteArrayAsync().Result);
        answer = m_site.SendRaw(HttpMethod.Post, "GetPexFile.aspx", new StringContent("<GetPexFile><SessionID>" + session + "</SessionID>"
            + "<File Type=\"xml\" GZip=\"false\">pex1</File><Name>n</Name><ZipCRC>0</ZipCRC></GetPexFile>"));
        Assert.Equal(exhibit, answer.Content.ReadAsByteArrayAsync().Result);
    }

    /// <summary>
    /// The inner part lets a test add or leave out backupDir and ID, while the other fields stay
    /// fixed.
    /// </summary>
    static string Outline(string session, string inner)
    {
        return "<UpdateOutlineReferencesinFile><SessionID>" + session + "</SessionID>" + inner + "<title>t</title><GUID>outline1</GUID>"
            + "<oldReferenceGuid>old-ref</oldReferenceGuid><newReferenceGuid>new-ref</newReferenceGuid>"
            + "<eOldReferenceType>1</eOldReferenceType><eNewReferenceType>2</eNewReferenceType></UpdateOutlineReferencesinFile>";
    }

    [Fact]
    public void AnOutlineReferenceIsReplacedAfterABackup()
    {
        string session = m_site.OpenNewCase();
        // old-ref appears twice. The count is (length − length without "old-ref") / 7 = 14 / 7 =
        // 2.
        string text = "<a href=\"old-ref\"/><b ref=\"old-ref\"/>";
        m_site.PutFile(session, "outline1", "xml", Encoding.UTF8.GetBytes(text));
        var answer = m_site.Post("UpdateOutlineReferencesinFile.aspx", Outline(session, "<backupDir>backup</backupDir><ID>3</ID>"));
        // The replacement count comes back in the GetActualContentDirectoryOk tag.
        Assert.Equal("2", Site.Tag(answer.Body, "GetActualContentDirectoryOk"));
        // bkDir holds the path of the backup copy, which is made before the replacement, so it
        // still holds the original text.
        string backup = Site.Tag(answer.Body, "bkDir");
        Assert.EndsWith(Path.Combine("backup", "outline1.xml"), backup);
        Assert.Equal(text, File.ReadAllText(backup));
        Assert.Equal(text.Replace("old-ref", "new-ref"), Encoding.UTF8.GetString(Get(session, "outline1", "xml")));
    }

    [Fact]
    public void UpdateOutlineReferencesinFileWithoutIdNamesIt()
    {
        var answer = m_site.Post("UpdateOutlineReferencesinFile.aspx", Outline(m_site.OpenNewCase(), ""));
        // Without an ID element the page refuses with code 1600 and names the parameter.
        Assert.Equal("Invalid Parameters:  ID", Site.Error(answer, "1600"));
    }

    [Fact]
    public void AMissingFileIsNotFound()
    {
        var answer = m_site.GetFile(m_site.OpenNewCase(), "nothing", "txt");
        // A missing file still answers with status 299 and an error body carrying code 2.
        Site.Error((299, answer.Content.ReadAsStringAsync().Result), "2");
        Assert.Equal(299, (int)answer.StatusCode);
    }

    [Fact]
    public void AFileJobWithNoCaseOpenIsRefused()
    {
        // The session comes from a plain Login with no case opened, which the page refuses with
        // 1621.
        Site.Error(m_site.Post("FileExists.aspx", "<FileExists><SessionID>" + m_site.Login() + "</SessionID><File Type=\"txt\">a</File></FileExists>"), "1621");
    }

    [Fact]
    public void GetPexFileRefusesADotInTheName()
    {
        // A name containing a dot is refused with 1600.
        var answer = m_site.Post("GetPexFile.aspx", "<GetPexFile><SessionID>" + m_site.OpenNewCase() + "</SessionID>"
            + "<File Type=\"xml\" GZip=\"false\">pex.1</File><Name>n</Name><ZipCRC>0</ZipCRC></GetPexFile>");
        Site.Error(answer, "1600");
    }

    [Fact]
    public void AnUnknownTaskIsABadArgument()
    {
        // No task has the id "none", so the lookup fails and the page answers with code 87.
        var answer = m_site.Post("CheckGalraNiaTaskProgress.aspx", "<CheckGalraNiaTaskProgress><SessionID>" + m_site.Login() + "</SessionID><TaskID>none</TaskID></CheckGalraNiaTaskProgress>");
        Site.Error(answer, "87");
    }
}

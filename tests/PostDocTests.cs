/*
 * Exercises hq_postdoc.aspx end to end through Browser and checks both the rendered HTML and,
 * through Sql, what dbo.POS_POSTDOC holds. The tests rely on posts and users already in the
 * database, and each test opens its own signed-in Browser. Tests that add a post give it a fresh
 * subject from NewSubject, so reruns against the same database don't collide and Saved finds
 * exactly that row. The grid is driven with the postback arguments New, Edit|n, Update, Cancel,
 * Expand|n and Filter|field|option, and edit-form fields are named by the grid's E-prefixed editor
 * IDs.
 */
using System.Text.RegularExpressions;
using Xunit;

// A test for each thing hq_postdoc.aspx does, then the rules those rest on; each drives the page as a signed-in user would.
public class PostDocTests
{
    /// <summary>
    /// The grid gives each editor the ID E plus its column's position in Columns, so E4 is the
    /// fifth column and E8 a template holding the file boxes; reordering the page's columns changes
    /// these names.
    /// </summary>
    const string Subject = "ASPxGridView1$E4", Days = "ASPxGridView1$E5", Files1 = "ASPxGridView1$E8$tbFILES1";

    static Browser OpenPage()
    {
        var browser = new Browser("hq");
        browser.Get("hq_postdoc.aspx?Sel=HQ_PostDoc");
        return browser;
    }

    /// <summary>
    /// yyyyMMdd is how BEG_DATE and END_DATE read back through psql in the add and edit tests.
    /// </summary>
    static string Day(int days) => DateTime.Now.AddDays(days).ToString("yyyyMMdd");

    /// <summary>
    /// Eight hex characters of a new GUID keep each subject distinct across runs.
    /// </summary>
    static string NewSubject() => "公告" + Guid.NewGuid().ToString("N")[..8];

    /// <summary>
    /// The subject is written into the caller's dictionary, so the same Update postback carries it
    /// together with the caller's other edit-form values.
    /// </summary>
    static Browser AddPost(string subject, Dictionary<string, string> values)
    {
        Browser browser = OpenPage();
        browser.PostBack("New");
        values[Subject] = subject;
        browser.PostBack("Update", values);
        return browser;
    }

    /// <summary>
    /// psql returns one text value per row, so callers join several columns with concat_ws to
    /// compare them as one string.
    /// </summary>
    static string Saved(string subject, string fields) => Browser.Sql($"select {fields} from dbo.POS_POSTDOC where SUBJECT = '{subject}'");

    static void AssertLabel(Browser browser, string label, string text, bool shown = true)
    {
        // The span id ends in _label_ plus a row number, so any row counts; with shown false the
        // test asserts that no row shows that text.
        Assert.Equal(shown, Regex.IsMatch(browser.Html, $"_{label}_\\d+\">{text}</span>"));
    }

    [Fact]
    public void OpenPage_DefaultsToThisMonthAndListsItsPosts()
    {
        Browser browser = OpenPage();
        // Subtracting Day - 1 days moves back to the 1st; on the 17th, for example, AddDays(-16).
        DateTime first = DateTime.Today.AddDays(1 - DateTime.Today.Day);
        Assert.Contains($"value=\"{first:yyyy-MM-dd}\" name=\"deBEGDT\"", browser.Html);
        // Adding a month to the 1st and stepping back a day gives the month's last day: 1 January
        // becomes 1 February, then 31 January.
        Assert.Contains($"value=\"{first.AddMonths(1).AddDays(-1):yyyy-MM-dd}\" name=\"deENDDT\"", browser.Html);
        Assert.Contains("<td>年終盤點通知</td>", browser.Html);
        Assert.DoesNotContain("去年的公告", browser.Html);
    }

    [Fact]
    public void OpenPage_SendsStoreUsersAndUsersWithoutTheMenuRightBack()
    {
        // Get returns the URI after redirects; the third case keeps an allowed user but requests
        // the page without Sel.
        Assert.EndsWith("MainPage.aspx?Sel=HQ_PostDoc", new Browser("store").Get("hq_postdoc.aspx?Sel=HQ_PostDoc").ToString());
        Assert.EndsWith("MainPage.aspx?Sel=HQ_PostDoc", new Browser("guest").Get("hq_postdoc.aspx?Sel=HQ_PostDoc").ToString());
        Assert.EndsWith("MainPage.aspx?Sel=HQ_PostDoc", new Browser("hq").Get("hq_postdoc.aspx").ToString());
    }

    [Fact]
    public void Query_ListsThePostsCreatedInTheRange()
    {
        Browser browser = OpenPage();
        DateTime lastYear = DateTime.Today.AddYears(-1);
        // A window from the day before to the day after this date last year admits the year-old
        // post and leaves out this month's.
        browser.Submit(new() { ["deBEGDT"] = $"{lastYear.AddDays(-1):yyyy-MM-dd}", ["deENDDT"] = $"{lastYear.AddDays(1):yyyy-MM-dd}", ["btnQUERY"] = "查詢" });
        Assert.Contains("<td>去年的公告</td>", browser.Html);
        Assert.DoesNotContain("年終盤點通知", browser.Html);
    }

    [Fact]
    public void Query_EndBeforeStart_AlertsAndResetsTheEnd()
    {
        Browser browser = OpenPage();
        browser.Submit(new() { ["deBEGDT"] = "2026-03-10", ["deENDDT"] = "2026-03-01", ["btnQUERY"] = "查詢" });
        Assert.Contains("alert('查詢區間 日期迄天 不可小於 日期起天')", browser.Html);
        // After the alert the page sets the end date back to the start date.
        Assert.Contains("value=\"2026-03-10\" name=\"deENDDT\"", browser.Html);
    }

    [Fact]
    public void List_ShowsStoreNamesLevelsDescriptionsAttachmentsAndHover()
    {
        Browser browser = OpenPage();
        AssertLabel(browser, "labNO_STORE", "總公司");
        AssertLabel(browser, "labNO_STORE", "台北店");
        AssertLabel(browser, "labMESGLEVEL", "重要");
        AssertLabel(browser, "labMESGLEVEL", "一般");
        AssertLabel(browser, "labDESCRIPTIONHTML", "展開可查看內容...");
        AssertLabel(browser, "labFILES", "有 1 個附件");
        Assert.Contains("onmouseover=\"defcolor=this.style.backgroundColor;", browser.Html);
    }

    [Fact]
    public void Add_SavesThePostOfTheHeadOfficeStoreWithItsDatesAndFiles()
    {
        Browser browser = OpenPage();
        browser.PostBack("New");
        // A new row's store box offers only the head-office store, already selected, and the
        // creator box shows the signed-in user's name read-only.
        Assert.Matches("cbNO_STORE[^>]*>\\s*<option selected=\"selected\" value=\"HQ01\">總公司</option>\\s*</select>", browser.Html);
        Assert.Contains("value=\"王總部\" readonly", browser.Html);
        string subject = NewSubject();
        browser.PostBack("Update", new() { [Subject] = subject, [Days] = "5", ["ASPxGridView1$E6$cbMESGLEVEL"] = "H",
            ["ASPxGridView1$E7$ASPxMemo1"] = "請查收", [Files1] = "a.txt", ["ASPxGridView1$E8$tbFILES3"] = "b.txt" });
        // FILES is JSON naming all five file boxes, empty ones included, and END_DATE is today
        // plus the five retention days.
        Assert.Equal($"HQ01|H|請查收|王總部|{Day(0)}|{Day(5)}|{{\"tbFILES1\":\"a.txt\",\"tbFILES2\":\"\",\"tbFILES3\":\"b.txt\",\"tbFILES4\":\"\",\"tbFILES5\":\"\"}}",
            Saved(subject, "concat_ws('|', NO_STORE, MESGLEVEL, DESCRIPTIONHTML, CREATE_ID, BEG_DATE, END_DATE, FILES)"));
        Assert.Contains($"<td>{subject}</td><td>5</td>", browser.Html);
        // The attachment count covers only the non-empty boxes, two of the five here.
        AssertLabel(browser, "labFILES", "有 2 個附件");
    }

    [Fact]
    public void Edit_ShowsTheFilesAndRecomputesTheEndDate()
    {
        string subject = NewSubject();
        Browser browser = AddPost(subject, new() { [Days] = "5", [Files1] = "a.txt" });
        browser.PostBack("Edit|" + browser.Row(subject));
        Assert.Contains("value=\"a.txt\" name=\"ASPxGridView1$E8$tbFILES1\"", browser.Html);
        // Only Days is overridden; the subject and file box go back as the edit form rendered
        // them, so END_DATE moves to today plus 9 while BEG_DATE stays today.
        browser.PostBack("Update", new() { [Days] = "9" });
        Assert.Equal($"{Day(0)}|{Day(9)}|a.txt", Saved(subject, "concat_ws('|', BEG_DATE, END_DATE, FILES::json->>'tbFILES1')"));
        // A head-office user without an HQ store sees every store's posts; the store box keeps the edited row's store.
        Browser.Sql("insert into dbo.SYS_USERDAT values ('all', '林總管', null, null) on conflict do nothing; insert into dbo.SYS_USERMENU values ('all', 'HQ_PostDoc') on conflict do nothing");
        Browser all = new Browser("all");
        all.Get("hq_postdoc.aspx?Sel=HQ_PostDoc");
        all.PostBack("Edit|" + all.Row("冷氣保養"));
        Assert.Contains("<option selected=\"selected\" value=\"S001\">", all.Html);
    }

    [Fact]
    public void Validate_NamesEachFieldInError()
    {
        Browser browser = OpenPage();
        browser.PostBack("New");
        // Posting with nothing filled fails both required fields, and the row error names each one
        // in parentheses.
        browser.PostBack("Update");
        Assert.Contains("新增錯誤(主旨)(保留天數)", browser.Html);
        Assert.Contains("主旨不可空白", browser.Html);
        Assert.Contains("保留天數不可空白", browser.Html);
        browser.PostBack("Update", new() { [Subject] = "x", [Days] = "0" });
        Assert.Contains("保留天數必須大於0", browser.Html);
        // Fields not given are resent from the form, so subject x stays while days becomes a
        // non-integer.
        browser.PostBack("Update", new() { [Days] = "1.5" });
        Assert.Contains("保留天數輸入型態錯誤", browser.Html);
        browser.PostBack("Cancel");
        browser.PostBack("Edit|" + browser.Row("年終盤點通知"));
        browser.PostBack("Update", new() { [Subject] = "" });
        Assert.Contains("修改錯誤(主旨)", browser.Html);
        // Neither failed insert nor failed update reached the table.
        Assert.Equal("0", Browser.Sql("select count(*) from dbo.POS_POSTDOC where SUBJECT in ('x', '')"));
    }

    [Fact]
    public void Expand_ShowsTheDescriptionAndALinkPerAttachment()
    {
        Browser browser = OpenPage();
        browser.PostBack("Expand|" + browser.Row("年終盤點通知"));
        Assert.Contains("請各店於月底前完成盤點。</textarea>", browser.Html);
        Assert.Contains("href=\"/DOC/盤點表.xlsx\"", browser.Html);
        Assert.DoesNotContain("沒有附件", browser.Html);
        // Expanding a second row replaces the first detail row, since the grid keeps one detail
        // open at a time.
        browser.PostBack("Expand|" + browser.Row("冷氣保養"));
        Assert.Contains("本週五冷氣保養。</textarea>", browser.Html);
        Assert.DoesNotContain("/DOC/", browser.Html);
        Assert.Contains("沒有附件", browser.Html);
    }

    [Fact]
    public void Upload_SavesTheFileThatAPostThenLinksTo()
    {
        Browser browser = OpenPage();
        browser.PostBack("New");
        // The file name reuses the subject's random part after its two-character prefix, so it is
        // new on each run.
        string subject = NewSubject(), file = subject[2..] + ".txt";
        browser.Submit(new() { [Subject] = subject, ["btnFileUpload"] = "上傳" }, file);
        Assert.Contains("alert('上傳成功！", browser.Html);
        Assert.Contains($"value=\"{file}\" name=\"ASPxTextBox1\"", browser.Html);
        browser.PostBack("Update", new() { [Days] = "3", [Files1] = file });
        browser.PostBack("Expand|" + browser.Row(subject));
        string link = Regex.Match(browser.Html, "href=\"(/DOC/[^\"]*)\"").Groups[1].Value;
        // A fresh HttpClient without the session's cookies fetches the link and gets back the
        // uploaded text.
        Assert.Equal("attachment", new HttpClient().GetStringAsync("http://127.0.0.1:8080" + link).Result);
        browser.Submit(new() { ["btnFileUpload"] = "上傳" }, file);
        // Uploading the same name again yields a stored name prefixed with word characters and an
        // underscore.
        Assert.Matches($"value=\"\\w+_{file}\" name=\"ASPxTextBox1\"", browser.Html);
        browser.Submit(new() { ["btnFileUpload"] = "上傳" });
        Assert.Contains("alert('請先讀取檔案。')", browser.Html);
    }

    [Fact]
    public void HeaderFilter_ShowsOnlyTheRowsOfTheChosenValue()
    {
        Browser browser = OpenPage();
        // Finds an option's position in a header filter select by its text; that position is what
        // Filter|field| posts, and an empty one clears that column's filter.
        string Option(string text) => Regex.Match(browser.Html, $"value=\"(\\d+)\">{text}</option>").Groups[1].Value;
        browser.PostBack("Filter|NO_STORE|" + Option("台北店"));
        AssertLabel(browser, "labNO_STORE", "台北店");
        AssertLabel(browser, "labNO_STORE", "總公司", false);
        browser.PostBack("Filter|NO_STORE|");
        AssertLabel(browser, "labNO_STORE", "總公司");
        // The store filter was cleared just before, so only the creator filter applies here.
        browser.PostBack("Filter|CREATE_ID|" + Option("李店長"));
        Assert.Contains("<td>冷氣保養</td>", browser.Html);
        Assert.DoesNotContain("<td>年終盤點通知</td>", browser.Html);
        browser.PostBack("Filter|CREATE_ID|");
        browser.PostBack("Filter|MESGLEVEL|" + Option("重要"));
        AssertLabel(browser, "labMESGLEVEL", "重要");
        AssertLabel(browser, "labMESGLEVEL", "一般", false);
    }
}

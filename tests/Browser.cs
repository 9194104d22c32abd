/*
 * Signs in at construction by loading MainPage.aspx and posting its login form, so every later
 * call runs as that user. Each Get, Submit or PostBack replaces Html with the response body and
 * url with the URI the request finally reached after redirects, and the next Submit posts to that
 * URI. Submit scrapes the current Html for the fields the form would send and lays the caller's
 * values over them, and PostBack adds the grid's event target and argument on top. Sql runs a
 * query through the psql command line against the test database and returns its trimmed text
 * output.
 */
using System.Diagnostics;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;

// Drives the site that test.sh starts as a browser does: GET a page, then post its form back with its fields, cookies kept.
class Browser
{
    const string Site = "http://127.0.0.1:8080/DOCUMENT/";
    readonly HttpClient client = new HttpClient();
    public string Html;
    /// <summary>
    /// The URI after redirects; Submit posts back to it, and Get returns it so a test can check
    /// where a request ended up.
    /// </summary>
    Uri url;

    public Browser(string userId)
    {
        Get("MainPage.aspx");
        Submit(new() { ["tbUSER_ID"] = userId, ["btnLogin"] = "登入" });
    }

    public Uri Get(string path)
    {
        Load(client.GetAsync(Site + path));
        return url;
    }

    void Load(Task<HttpResponseMessage> request)
    {
        HttpResponseMessage response = request.Result;
        url = response.RequestMessage.RequestUri;
        Html = response.Content.ReadAsStringAsync().Result;
    }

    static string Attribute(string tag, string name)
    {
        Match match = Regex.Match(tag, name + "=\"([^\"]*)\"");
        return match.Success ? WebUtility.HtmlDecode(match.Groups[1].Value) : null;
    }

    // The fields a browser posts: enabled inputs but buttons and files, each select's chosen option, textareas.
    Dictionary<string, string> Fields()
    {
        var fields = new Dictionary<string, string>();
        foreach (Match input in Regex.Matches(Html, "<input([^>]*)>"))
            if (!Regex.IsMatch(input.Value, "type=\"(submit|file)\"|disabled"))
                fields[Attribute(input.Value, "name")] = Attribute(input.Value, "value") ?? "";
        foreach (Match select in Regex.Matches(Html, "<select([^>]*)>(.*?)</select>", RegexOptions.Singleline))
            if (Attribute(select.Groups[1].Value, "name") is string name)
            {
                // A select with no selected option sends its first option, as a browser does; the
                // pattern expects selected to be the first attribute of the option tag.
                Match selected = Regex.Match(select.Groups[2].Value, "<option selected[^>]*>");
                fields[name] = Attribute((selected.Success ? selected : Regex.Match(select.Groups[2].Value, "<option[^>]*>")).Value, "value");
            }
        // The optional line break after the opening tag is dropped because a browser ignores a
        // leading newline in a textarea.
        foreach (Match text in Regex.Matches(Html, "<textarea([^>]*)>\r?\n?(.*?)</textarea>", RegexOptions.Singleline))
            fields[Attribute(text.Groups[1].Value, "name")] = WebUtility.HtmlDecode(text.Groups[2].Value);
        return fields;
    }

    public void Submit(Dictionary<string, string> values, string fileName = null)
    {
        var form = new MultipartFormDataContent();
        // Caller values win: scraped fields come first in the concatenation, so the last entry of
        // each name group is the caller's when both are present.
        foreach (var field in Fields().Concat(values).GroupBy(f => f.Key))
            form.Add(new StringContent(field.Last().Value), field.Key);
        // The uploaded file always holds the text attachment, which the upload test reads back.
        if (fileName != null) form.Add(new ByteArrayContent(Encoding.UTF8.GetBytes("attachment")), "FileUpload1", fileName);
        Load(client.PostAsync(url, form));
    }

    public void PostBack(string argument, Dictionary<string, string> values = null)
    {
        values ??= new();
        values["__EVENTTARGET"] = "ASPxGridView1";
        values["__EVENTARGUMENT"] = argument;
        Submit(values);
    }

    // The visible index of the grid row with this subject.
    public int Row(string subject)
    {
        // Takes the Edit link whose row reaches a cell holding exactly this subject before any
        // later Edit link; with no such row the group is empty and int.Parse throws
        // FormatException.
        return int.Parse(Regex.Match(Html, @"Edit\|(\d+)'\)"">編輯</a> </td>((?!Edit\|).)*?<td>" + subject + "</td>", RegexOptions.Singleline).Groups[1].Value);
    }

    public static string Sql(string query)
    {
        // -t and -A make psql print bare unaligned rows, so a single value comes back as plain
        // text.
        var psql = Process.Start(new ProcessStartInfo("psql")
        {
            ArgumentList = { "-h", "127.0.0.1", "-p", "5439", "-U", "postgres", "-d", "pos", "-tAc", query },
            RedirectStandardOutput = true
        });
        string result = psql.StandardOutput.ReadToEnd().Trim();
        psql.WaitForExit();
        return result;
    }
}

using System.Net;
using System.Text.RegularExpressions;

// Uses the page as a browser does: one session, and postbacks that send back every field the page shows.
public sealed class Browser
{
    readonly HttpClient http;
    public string Html = "";

    public Browser(Site site)
    {
        // The cookie container carries the session cookie from this first GET into every later
        // post, so each Browser is its own session on the server.
        http = new HttpClient(new HttpClientHandler { CookieContainer = new CookieContainer() }) { BaseAddress = site.Address };
        Html = http.GetStringAsync("Default.aspx").Result;
    }

    // fields: the list's new value with __EVENTTARGET for a change, or the button's name for a click
    public void Post(params (string name, string value)[] fields)
    {
        var form = new Dictionary<string, string>();
        // This pattern needs the attributes in the order type, name, id, value; a hidden input
        // rendered any other way is not sent back.
        foreach (Match m in Regex.Matches(Html, "<input type=\"hidden\" name=\"([^\"]+)\" id=\"[^\"]+\" value=\"([^\"]*)\""))
            form[m.Groups[1].Value] = WebUtility.HtmlDecode(m.Groups[2].Value);
        // A disabled control is left out of the form, as a browser leaves it out.
        if (Enabled("txtName"))
            form["txtName"] = WebUtility.HtmlDecode(Regex.Match(Html, "name=\"txtName\"[^>]*value=\"([^\"]*)\"").Groups[1].Value);
        foreach (var list in new[] { "lstCategory", "lstInstance", "lstCounter" })
            if (Enabled(list))
                form[list] = Selected(list);
        // The caller's fields go in last, so they override anything read from the page.
        foreach (var (name, value) in fields)
            form[name] = value;
        var answer = http.PostAsync("Default.aspx", new FormUrlEncodedContent(form)).Result;
        // A failing status throws here, so the test fails instead of reading an error page.
        answer.EnsureSuccessStatusCode();
        Html = answer.Content.ReadAsStringAsync().Result;
    }

    public void Tick() => Post(("__EVENTTARGET", "tmrRefresh"));

    /// <summary>
    /// Takes the text up to the next tag of the first element with that id, or "" when there is
    /// none.
    /// </summary>
    public string Text(string id) =>
        WebUtility.HtmlDecode(Regex.Match(Html, $"id=\"{id}\"[^>]*>([^<]*)<").Groups[1].Value.Trim());

    /// <summary>
    /// The invariant culture makes "0.00" parse the same on any machine; an empty label throws.
    /// </summary>
    public double Number(string id) => double.Parse(Text(id), System.Globalization.CultureInfo.InvariantCulture);

    string List(string id) => Regex.Match(Html, $"<select name=\"{id}\".*?</select>", RegexOptions.Singleline).Value;

    public List<string> Options(string id) =>
        Regex.Matches(List(id), "<option[^>]*value=\"([^\"]*)\"").Select(m => WebUtility.HtmlDecode(m.Groups[1].Value)).ToList();

    /// <summary>
    /// Gives "" when no option is marked selected, or when the selected attribute does not come
    /// before value.
    /// </summary>
    public string Selected(string id) =>
        WebUtility.HtmlDecode(Regex.Match(List(id), "<option selected=\"selected\" value=\"([^\"]*)\"").Groups[1].Value);

    public bool Enabled(string id) => !Regex.IsMatch(Html, $"<[^>]*name=\"{id}\"[^>]*disabled");

    public bool Sampling => Html.Contains("{\"enabled\":true,\"interval\":1000,\"uniqueID\":\"tmrRefresh\"}");

    public int Bars => Regex.Matches(Html, "width:3px;").Count;
}

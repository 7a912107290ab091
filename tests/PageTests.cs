/*
 * xUnit tests that drive the page through Browser against one running Site, which the class
 * fixture shares. Each test opens its own Browser and so its own session. The tests cover filling
 * the lists, loading a host, choosing from the lists, timed sampling, the 250-point chart and the
 * quick buttons.
 */
using Xunit;

public class PageTests : IClassFixture<Site>
{
    readonly Site site;

    public PageTests(Site site) => this.site = site;

    [Fact]
    public void Opening_lists_the_categories_sorted_with_the_first_filled()
    {
        var page = new Browser(site);
        var categories = page.Options("lstCategory");
        Assert.Contains("Processor", categories);
        // The category list must already come in invariant-culture order.
        Assert.Equal(categories.Order(StringComparer.InvariantCulture), categories);
        Assert.Equal(categories[0], page.Selected("lstCategory"));
        Assert.NotEmpty(page.Selected("lstInstance"));
        Assert.NotEmpty(page.Selected("lstCounter"));
        // The chart shows 250 bars even before any point is taken.
        Assert.Equal(250, page.Bars);
        Assert.Equal("0", page.Text("lblPoints"));
    }

    [Fact]
    public void Load_counters_for_a_host()
    {
        var page = new Browser(site);
        // A host that cannot be read leaves the message and empties all three lists.
        page.Post(("txtName", "nohost"), ("btnLoadCounters", "Load Counters for this Host"));
        Assert.Equal("Failed to load the Categories", page.Text("lblMessage"));
        Assert.Empty(page.Options("lstCategory"));
        Assert.Empty(page.Options("lstInstance"));
        Assert.Empty(page.Options("lstCounter"));

        // Loading with "." must clear the earlier message and fill the lists again.
        page.Post(("txtName", "."), ("btnLoadCounters", "Load Counters for this Host"));
        Assert.Equal("", page.Text("lblMessage"));
        Assert.Contains("Processor", page.Options("lstCategory"));
        Assert.NotEmpty(page.Options("lstCounter"));
    }

    [Fact]
    public void Choosing_a_category_an_instance_and_a_counter()
    {
        var page = new Browser(site);
        // __EVENTTARGET names the list, so the server handles this post as a change of that list.
        page.Post(("__EVENTTARGET", "lstCategory"), ("lstCategory", "Processor"));
        Assert.Contains("_Total", page.Options("lstInstance"));
        Assert.Contains("% Processor Time", page.Options("lstCounter"));
        Assert.Equal(250, page.Bars);

        page.Post(("__EVENTTARGET", "lstCounter"), ("lstCounter", "% Processor Time"));
        Assert.Equal("% Processor Time", page.Selected("lstCounter"));
        Assert.Equal(250, page.Bars);

        // Changing the instance keeps the counter list filled.
        page.Post(("__EVENTTARGET", "lstInstance"), ("lstInstance", "0"));
        Assert.Equal("0", page.Selected("lstInstance"));
        Assert.Contains("% Processor Time", page.Options("lstCounter"));
        Assert.Equal(250, page.Bars);
    }

    [Fact]
    public void Start_ticks_stop_and_clear()
    {
        var page = new Browser(site);
        // ASP.NET's Requests Total of the site itself grows with the ticks
        page.Post(("__EVENTTARGET", "lstCategory"), ("lstCategory", "ASP.NET"));
        page.Post(("__EVENTTARGET", "lstCounter"), ("lstCounter", "Requests Total"));
        // Start must disable every control that would change the counter being sampled.
        page.Post(("btnStart", "Start"));
        Assert.True(page.Sampling);
        Assert.True(page.Enabled("btnStop"));
        Assert.False(page.Enabled("btnStart"));
        Assert.False(page.Enabled("btnLoadCounters"));
        Assert.False(page.Enabled("txtName"));
        Assert.Equal("0", page.Text("lblPoints"));

        // This tick gives point 1 and the loop adds points 2 to 4, so "4" is expected after Stop.
        // The counter only grows, so the last value is the high, the first is the low and the
        // average lies between them.
        page.Tick();
        double first = page.Number("lblLast"), last = first;
        for (int points = 2; points <= 4; points++)
        {
            page.Tick();
            Assert.Equal(points.ToString(), page.Text("lblPoints"));
            Assert.True(page.Number("lblLast") >= last);
            last = page.Number("lblLast");
            Assert.Equal(last, page.Number("lblHigh"));
            Assert.Equal(first, page.Number("lblLow"));
            Assert.InRange(page.Number("lblAverage"), first, last);
            Assert.Equal(page.Text("lblHigh"), page.Text("cellMax1"));
            Assert.Equal(page.Text("lblHigh"), page.Text("cellMax2"));
        }
        // The value must grow strictly, because each tick is itself a request to the site.
        Assert.True(last > first);

        page.Post(("btnStop", "Stop"));
        Assert.False(page.Sampling);
        Assert.True(page.Enabled("btnStart"));
        Assert.False(page.Enabled("btnStop"));
        Assert.True(page.Enabled("lstCategory"));
        // Stop keeps the points collected so far.
        Assert.Equal("4", page.Text("lblPoints"));

        page.Post(("btnClear", "Clear"));
        Assert.Equal("0", page.Text("lblPoints"));
        // Clear resets the labels to the "0.00" format, not to empty.
        foreach (var label in new[] { "lblLast", "lblHigh", "lblAverage", "lblLow", "cellMax1" })
            Assert.Equal("0.00", page.Text(label));
    }

    [Fact]
    public void The_chart_keeps_the_last_250_points()
    {
        var page = new Browser(site);
        page.Post(("btnStart", "Start"));
        // 251 ticks is one more than the chart holds, so the count must stop at 250.
        for (int i = 0; i < 251; i++)
            page.Tick();
        Assert.Equal("250", page.Text("lblPoints"));
        Assert.Equal(250, page.Bars);
    }

    [Fact]
    public void Quick_buttons_select_their_counter_and_start()
    {
        var page = new Browser(site);
        // A click sends the button's name with its text as value.
        page.Post(("btnProcessor", "CPU Usage"));
        Assert.Equal("Processor", page.Selected("lstCategory"));
        Assert.Equal("", page.Text("lblMessage"));
        Assert.Equal("_Total", page.Selected("lstInstance"));
        Assert.Equal("% Processor Time", page.Selected("lstCounter"));
        Assert.True(page.Sampling);

        page.Post(("btnNetwork", "Network Bytes Sent/sec"));
        Assert.Equal("Network Interface", page.Selected("lstCategory"));
        Assert.Equal("Bytes Sent/sec", page.Selected("lstCounter"));
        Assert.True(page.Sampling);

        // their Windows categories are not on Mono: each falls back to the first category and starts
        foreach (var (button, text) in new[] { ("btnMemory", "Memory Usage"), ("btnHardDrive", "C: MB Free"),
                                               ("btnHDRead", "C: Read Bytes/sec"), ("btnHDWrite", "C: Write Bytes/sec") })
        {
            // Each quick button is pressed from the same state, the one the CPU quick button
            // leaves.
            page.Post(("btnProcessor", "CPU Usage"));
            page.Post((button, text));
            Assert.Equal(page.Options("lstCategory")[0], page.Selected("lstCategory"));
            Assert.True(page.Sampling);
            Assert.True(page.Enabled("btnStop"));
        }
    }
}

/*
 * Code-behind for a page that lets a user browse Windows performance counters on a named machine
 * and start polling one of them. The user picks a category, then an instance, then a counter, in
 * that order. Each choice fills the next list, and "-1" marks each list's placeholder entry.
 * StartPerfmon copies the three selections and the machine name into the shared utilities fields
 * and turns on tmrRefresh. On each tick, utilities.UpdateStatsTable refreshes the table and stat
 * labels. The preset buttons fill the lists and select the values in code, then take the same
 * start path.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Diagnostics;

public partial class _Default : System.Web.UI.Page 
{
    bool PerfmonStarted
    {
        // A missing ViewState entry reads as false, so the first request counts as not started.
        // The value persists across postbacks because ViewState does.
        get { return ViewState["PerfmonStarted"] != null && (bool)ViewState["PerfmonStarted"]; }
        set { ViewState["PerfmonStarted"] = value; }
    }
    protected void Page_Load(object sender, EventArgs e)
    {
        
    }

    protected void btnLoadCounters_Click(object sender, EventArgs e)
    {

        lstCategory.Items.Clear();

        string szMachineName = this.txtName.Text;

        try
        {
            PerformanceCounterCategory[] PCC;
            PCC = PerformanceCounterCategory.GetCategories(szMachineName);

            for (int i = 0; i < PCC.Length; i++)
            {
                ListItem liTemp = new ListItem();
                liTemp.Text = PCC[i].CategoryName;
                liTemp.Value = PCC[i].CategoryName;

                // A multi-instance category that currently has no instances is left out of the
                // list. SingleInstance categories are kept even though they report no instance
                // names.
                if (PCC[i].GetInstanceNames().Length > 0 || PCC[i].CategoryType == PerformanceCounterCategoryType.SingleInstance)
                    lstCategory.Items.Add(liTemp);
            }

            // Inserted after the loop so the "-1" placeholder is always first. The change handlers
            // test for "-1" to ignore it.
            lstCategory.Items.Insert(0, new ListItem("Select a category...", "-1"));

            this.lblMessage.Text = lstCategory.Items.Count.ToString() + " Counter Categories Loaded.";
        }
        catch (Exception ex)
        {

            this.lblMessage.Text = "Error: " + Server.HtmlEncode(ex.Message);
        }

    }

    /// <summary>
    /// The counter list is cleared even when the placeholder is chosen. This keeps counters from
    /// the previous category from staying selectable.
    /// </summary>
    protected void lstCategory_SelectedIndexChanged(object sender, EventArgs e)
    {
        // get instances 
        if (lstCategory.SelectedValue != "-1")
            LoadInstances(this.txtName.Text, lstCategory.SelectedValue);

        lstCounter.Items.Clear(); 

    }

    /// <summary>
    /// Clears the message and the instance list first. A failing lookup, such as an unknown
    /// category or an unreachable machine, then leaves an empty list plus an error message rather
    /// than stale entries.
    /// </summary>
    protected void LoadInstances(string MachineName, string CategoryName)
    {
        this.lblMessage.Text = "";

        lstInstance.Items.Clear();

        try
        {
            PerformanceCounterCategory PCC;
            PCC = new PerformanceCounterCategory(CategoryName, MachineName);


            string[] Names;
            Names = PCC.GetInstanceNames();

            for (int i = 0; i < Names.Length; i++)
            {
                ListItem liTemp = new ListItem();
                liTemp.Text = Names[i];
                liTemp.Value = Names[i];

                lstInstance.Items.Add(liTemp);
                
            }

            lstInstance.Items.Insert(0, new ListItem("Select an instance...", "-1"));

        }
        catch (Exception ex)
        {
            this.lblMessage.Text = "Error: " + Server.HtmlEncode(ex.Message);
        }
    }

    protected void lstInstance_SelectedIndexChanged(object sender, EventArgs e)
    {
        if (lstInstance.SelectedValue != "-1")
            LoadCounters(this.txtName.Text, this.lstCategory.SelectedValue, this.lstInstance.SelectedValue);


    }

    protected void LoadCounters(string MachineName, string CategoryName, string InstanceName)
    {
        this.lblMessage.Text = "";
        lstCounter.Items.Clear();

        try
        {
            PerformanceCounterCategory PCC;
            PCC = new PerformanceCounterCategory(CategoryName, MachineName);

            InstanceDataCollectionCollection nvc;
            // ReadCategory returns one collection per counter, keyed by counter name, so the keys
            // alone give the counter list.
            nvc = PCC.ReadCategory();


            foreach (string key in nvc.Keys)
            {
                ListItem liTemp = new ListItem();
                liTemp.Text = key;
                liTemp.Value = key;

                lstCounter.Items.Add(liTemp);
            }

            lstCounter.Items.Insert(0, new ListItem("Select a counter...", "-1"));

        }
        catch (Exception ex)
        {
            
            this.lblMessage.Text = "Error: " + Server.HtmlEncode(ex.Message);  
        }


    }

    protected void lstCounter_SelectedIndexChanged(object sender, System.EventArgs e)
    {
        this.txtName.Text = txtName.Text;
    }

    /// <summary>
    /// The stat labels and the shared data buffer are reset before starting, so the first tick
    /// begins from zero points.
    /// </summary>
    protected void btnStart_Click(object sender, EventArgs e)
    {
     
        this.lblLast.Text = "0.00";
        this.lblLow.Text = "0.00";
        this.lblHigh.Text = "0.00";
        this.lblAverage.Text = "0.00";
        this.lblPoints.Text = "0";

        if (utilities.curData.Length > 0)
        {
            Array.Clear(utilities.curData, 0, utilities.curData.Length);
            utilities.PointsCollected = 0;
        }

        this.tblData.Rows.Clear();

        try
        {
            utilities.MaxValue1 = System.Convert.ToDouble(this.cellMax1.Text);
            utilities.MaxValue2 = System.Convert.ToDouble(this.cellMax2.Text);
        }
        catch { }

        // This only checks that a category value exists. StartPerfmon then rejects any placeholder
        // selection.
        if (this.lstCategory.SelectedValue.Length > 0)
        {
            StartPerfmon();
            
        }
        else
            this.lblMessage.Text = "Please select a category before starting perfmon tracing.";

        
    }

    protected void btnStop_Click(object sender, EventArgs e)
    {
        
        StopPerfmon();

        
       
    }

    protected void btnClear_Click(object sender, EventArgs e)
    {
        StopPerfmon();
        this.tblData.Rows.Clear();
        this.lblMessage.Text = "";
    }

    /// <summary>
    /// Requires all three lists to hold real selections. While polling, every input control is
    /// disabled so the selections copied into utilities cannot drift from what the lists show.
    /// </summary>
    protected void StartPerfmon()
    {
        
        this.lblMessage.Text = "";

        if (lstCategory.SelectedValue != "-1" && lstInstance.SelectedValue != "-1" && lstCounter.SelectedValue != "-1")
        {
            utilities.Instance = this.lstInstance.SelectedValue;
            utilities.Category = this.lstCategory.SelectedValue;
            utilities.Counter = this.lstCounter.SelectedValue;
            utilities.ServerName = this.txtName.Text;
            btnStop.Enabled = true;
            btnStart.Enabled = false;
            btnLoadCounters.Enabled = false;
            btnClear.Enabled = false;
            lstCategory.Enabled = false;
            lstCounter.Enabled = false;
            lstInstance.Enabled = false;
            // Enabling the timer starts the postbacks that drive tmrRefresh_Tick.
            tmrRefresh.Enabled = true;         
            PerfmonStarted = true;
            this.lblMessage.Text = "Refreshing data for " 
                + utilities.Category + ": " 
                + utilities.Instance + ": " 
                + utilities.Counter + " on " 
                + utilities.ServerName;
                
        }
        else
            this.lblMessage.Text = "Please select a category/instance/counter before starting a perfmon trace.";
    }

    protected void StopPerfmon()
    {
        btnStop.Enabled = false;
        btnStart.Enabled = true;
        btnLoadCounters.Enabled = true;
        btnClear.Enabled = true;
        lstCategory.Enabled = true;
        lstCounter.Enabled = true;
        lstInstance.Enabled = true;
        tmrRefresh.Enabled = false;

        // Read before it is reset below. The message is cleared only when a trace was running, so
        // a prompt such as the "please select" text survives a stop that had nothing to stop.
        if (PerfmonStarted)
            this.lblMessage.Text = "";

        PerfmonStarted = false;
    }

    protected void tmrRefresh_Tick(Object sender, EventArgs e)
    {
            // Reloads the point count from the label on each tick, because the label's text
            // survives the postback between ticks.
            utilities.PointsCollected = (int)Convert.ToDouble(this.lblPoints.Text);
        
            // Passes the table and labels directly to utilities, which fills them. The table width
            // is passed as text.
            utilities.UpdateStatsTable(this.tblData, this.lblLow, this.lblHigh, this.lblAverage, this.lblPoints, 25, this.tblData.Width.Value.ToString());
            
    }


    protected void btnProcessor_Click(object sender, EventArgs e)
    {
        // Each preset stops any running trace first. It then fills the counter and instance lists
        // before assigning SelectedValue, because the preset values must already exist as list
        // items to be selected.
        StopPerfmon();
        LoadCounters(this.txtName.Text, "Processor", "_Total");
        LoadInstances(this.txtName.Text, "Processor");
        this.lstCategory.SelectedValue = "Processor";
        this.lstInstance.SelectedValue = "_Total";
        this.lstCounter.SelectedValue = "% Processor Time";


        StartPerfmon();
    }

    protected void btnMemory_Click(object sender, EventArgs e)
    {
        StopPerfmon();
        // Memory is read with an empty instance name, and the instance list is emptied and set to
        // "". That value is not "-1", so StartPerfmon's check still passes.
        LoadCounters(this.txtName.Text, "Memory", "");
        this.lstCategory.SelectedValue = "Memory";
        this.lstInstance.Items.Clear();
        this.lstInstance.SelectedValue = "";
        this.lstCounter.SelectedValue = "Available MBytes";

        StartPerfmon();
    }

    protected void btnHardDrive_Click(object sender, EventArgs e)
    {
        StopPerfmon();
        LoadCounters(this.txtName.Text, "LogicalDisk", "C:");
        LoadInstances(this.txtName.Text, "LogicalDisk");
        this.lstCategory.SelectedValue = "LogicalDisk";
        this.lstInstance.SelectedValue = "C:";
        this.lstCounter.SelectedValue = "Free Megabytes";


        StartPerfmon();
    }

    protected void btnHDRead_Click(object sender, EventArgs e)
    {
        StopPerfmon();
        LoadCounters(this.txtName.Text, "LogicalDisk", "C:");
        LoadInstances(this.txtName.Text, "LogicalDisk");
        this.lstCategory.SelectedValue = "LogicalDisk";
        this.lstInstance.SelectedValue = "C:";
        this.lstCounter.SelectedValue = "Disk Read Bytes/sec";


        StartPerfmon();
    }

    protected void btnHDWrite_Click(object sender, EventArgs e)
    {
        StopPerfmon();
        LoadCounters(this.txtName.Text, "LogicalDisk", "C:");
        LoadInstances(this.txtName.Text, "LogicalDisk");
        this.lstCategory.SelectedValue = "LogicalDisk";
        this.lstInstance.SelectedValue = "C:";
        this.lstCounter.SelectedValue = "Disk Write Bytes/sec";


        StartPerfmon();
    }

    protected void btnNetwork_Click(object sender, EventArgs e)
    {
        StopPerfmon();
        // Uses a fixed network adapter instance name and leaves the instance list as it is.
        // StartPerfmon therefore depends on whatever the instance list already holds.
        LoadCounters(this.txtName.Text, "Network Interface", "Intel[R] Dual Band Wireless-AC 3168 _4");
        this.lstCategory.SelectedValue = "Network Interface";
        this.lstCounter.SelectedValue = "Bytes Sent/sec";
        

        StartPerfmon();
    }
}

/*
 * Shows a live bar chart of one Windows performance counter, read from the local machine or from a
 * named remote machine and refreshed by an AJAX timer. Choosing a category reloads the instance
 * list, which in turn reloads the counter list, so the three drop-downs stay consistent from top
 * to bottom. Start turns on the timer, and each tick reads one sample, appends it to a list held
 * in the session and redraws a table of bars with last, high, average and low figures. The session
 * holds the cached counter, the sample list and a running maximum. Every selection change clears
 * the cached counter, so the next sample uses the new choice.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Diagnostics;

public class _Default : System.Web.UI.Page, System.Web.SessionState.IRequiresSessionState
{
    #region Fields

    /// <summary>
    /// Number of bar columns drawn and the largest number of samples kept; once this many are
    /// stored, the oldest is dropped for each new one.
    /// </summary>
    private const int iDataMax = 250;

    protected ScriptManager ScriptManager1;
    protected Label lblMessage;
    protected System.Web.UI.Timer tmrRefresh;
    protected TextBox txtName;
    protected Button btnLoadCounters;
    protected DropDownList lstCategory;
    protected DropDownList lstInstance;
    protected DropDownList lstCounter;
    protected Button btnStart;
    protected Button btnStop;
    protected Button btnClear;
    protected Button btnProcessor;
    protected Button btnMemory;
    protected Button btnHardDrive;
    protected Button btnHDRead;
    protected Button btnHDWrite;
    protected Button btnNetwork;
    protected Label lblLast;
    protected Label lblHigh;
    protected Label lblAverage;
    protected Label lblLow;
    protected UpdateProgress UpdateProgress1;
    protected Label lblPoints;
    protected TableCell cellMax1;
    protected TableCell cellMax2;
    protected Table tblData;
    protected UpdatePanel pnlAjax;
    protected HtmlForm form1;

    /// <summary>
    /// Set in LoadData for the current request only; the object that lives across postbacks is the
    /// one stored in the session under sTagSession_PerfCounter.
    /// </summary>
    private PerformanceCounter oPerfCounter;

    // Constants for Tag name of Session variables
    private string sTagSession_PerfCounter = "PerfCounter";
    /// <summary>
    /// Session key for the List&lt;float&gt; of samples, oldest first.
    /// </summary>
    private string sTagSession_ChartData = "ChartData";
    /// <summary>
    /// Session key for the running maximum used to scale the bars; it can exceed every sample still
    /// in the list, because only Start and Clear reset it.
    /// </summary>
    private string sTagSession_DataHigh = "DataHigh";
    /// <summary>
    /// Trimmed text of txtName, set at the start of each request; empty means the local machine.
    /// </summary>
    private string sMachineNameOrIP = "";

    #endregion Fields

    #region Proeprties

    protected System.Web.Profile.DefaultProfile Profile
    {
        get { return ((System.Web.Profile.DefaultProfile)Context.Profile); }
    }

    protected HttpApplication ApplicationInstance
    {
        get { return (Context.ApplicationInstance); }
    }

    #endregion Proeprties

    #region Events

    /// <summary>
    /// Check if the user enter the machine name or IP
    /// </summary>
    protected void Page_Load(object sender, EventArgs e)
    {
        lblMessage.Text = "";
        // Read on every request before any control event handler runs, so every list load and
        // counter creation in the request targets the machine currently typed in.
        sMachineNameOrIP = txtName.Text.Trim();
        // On the first request only, the category cascade fills all three lists and an empty chart
        // is drawn.
        if (IsPostBack == false)
        {
            this.LoadCategories("");
            this.DrawChart();
        }
        txtName.Focus();
    }

    #endregion Events

    #region Methods

    ///<summary>
    ///Loads a list of categories
    ///</summary>
    private void LoadCategories(string sDefaultCategory)
    {
        try
        {
            // The cached counter belongs to the previous selection, so it is dropped and LoadData
            // builds a new one on the next sample.
            Session[sTagSession_PerfCounter] = null;

            this.lstCategory.Items.Clear();
            this.lstCategory.SelectedIndex = -1;
            PerformanceCounterCategory[] aPerfCategory = null;
            // A machine name or IP lists that machine's categories; otherwise the local ones are
            // listed.
            if (sMachineNameOrIP.Length > 0)
            {
                aPerfCategory = PerformanceCounterCategory.GetCategories(sMachineNameOrIP);
            }
            else
            {
                aPerfCategory = PerformanceCounterCategory.GetCategories();
            }
            
            ListItem oItem;
            foreach (PerformanceCounterCategory oPerfCategory in aPerfCategory)
            {
                oItem = new ListItem(oPerfCategory.CategoryName, oPerfCategory.CategoryName);
                // A case-insensitive match marks the default category; an empty default matches no
                // non-empty name.
                if (oPerfCategory.CategoryName.ToLower() == sDefaultCategory.ToLower())
                {
                    oItem.Selected = true;
                }
                this.lstCategory.Items.Add(oItem);
            }

            // Sorting keeps each item's Selected flag, so the default stays chosen.
            SortListControl(lstCategory);
            if (this.lstCategory.Items.Count < 1)
                lblMessage.Text = "Failed to load the Categories";
            // With no match, the first sorted category is chosen. The instance list is then
            // reloaded from whichever category is selected, and that reload also refreshes the
            // counters.
            if ((this.lstCategory.SelectedIndex == -1) && (this.lstCategory.Items.Count > 0))
                this.lstCategory.SelectedIndex = 0; this.LoadInstances("");
        }
        catch (Exception ex)
        {
            // Any exception from the counter calls is shown HTML-encoded in the message label, and
            // the lists stay as far as they were filled.
            lblMessage.Text = Server.HtmlEncode(ex.Message);
        }
    }


    ///<summary>
    ///Loads a list of instances
    ///</summary>
    private void LoadInstances(string sDefaultInstance)
    {
        try
        {
            Session[sTagSession_PerfCounter] = null;

            this.lstInstance.Items.Clear();
            string sCategoryName = this.lstCategory.SelectedValue;
            // Empty when the category list is empty; the instance list then stays empty and
            // LoadCounters only clears the counter list.
            if (sCategoryName.Length > 0)
            {
                PerformanceCounterCategory oPerfCategory = null;
                if (sMachineNameOrIP.Length > 0)
                {
                    oPerfCategory = new PerformanceCounterCategory(sCategoryName, sMachineNameOrIP);
                }
                else
                {
                    oPerfCategory = new PerformanceCounterCategory(sCategoryName);
                }
                string[] asInstanceNames = oPerfCategory.GetInstanceNames();
                this.lstInstance.SelectedIndex = -1;
                ListItem oItem;
                foreach (string sInstanceName in asInstanceNames)
                {
                    oItem = new ListItem(sInstanceName, sInstanceName);
                    if (sInstanceName.ToLower() == sDefaultInstance.ToLower())
                    {
                        oItem.Selected = true;
                    }
                    this.lstInstance.Items.Add(oItem);
                }
                // A category with no instance names gets a placeholder with an empty value, so the
                // counter query can still run against it.
                if (asInstanceNames.Length < 1)
                {
                    this.lstInstance.Items.Add(new ListItem("-- All --", ""));
                }
                SortListControl(lstInstance);

                // Falls back to the first sorted instance when the default name, such as a
                // preset's drive or adapter, is not present on the machine.
                if ((this.lstInstance.SelectedIndex == -1) && (this.lstInstance.Items.Count > 0))
                    this.lstInstance.SelectedIndex = 0;
            }
            this.LoadCounters("");
        }
        catch (Exception ex)
        {
            lblMessage.Text = Server.HtmlEncode(ex.Message);
        }
    }

    ///<summary>
    ///Loads a list of Counters
    ///</summary>
    private void LoadCounters(string sDefaultCounter)
    {
        try
        {
            Session[sTagSession_PerfCounter] = null;

            this.lstCounter.Items.Clear();
            string sCategoryName = this.lstCategory.SelectedValue;
            string sInstance = this.lstInstance.SelectedValue;
            if (sCategoryName.Length > 0)
            {
                PerformanceCounterCategory oPerfCategory = null;
                if (sMachineNameOrIP.Length > 0)
                {
                    oPerfCategory = new PerformanceCounterCategory(sCategoryName, sMachineNameOrIP);
                }
                else
                {
                    oPerfCategory = new PerformanceCounterCategory(sCategoryName);
                }

                // A multi-instance category needs a named instance before its counters can be
                // listed. With none selected, the counter list stays empty and LoadData will not
                // sample.
                if ((sInstance.Length < 1) && (oPerfCategory.CategoryType == PerformanceCounterCategoryType.MultiInstance))
                {
                    return;
                }
                // For the "-- All --" placeholder the instance passed here is the empty string.
                PerformanceCounter[] aPerfCounters = oPerfCategory.GetCounters(sInstance);

                this.lstCounter.SelectedIndex = -1;
                ListItem oItem;
                foreach (PerformanceCounter oPerfCounter in aPerfCounters)
                {
                    oItem = new ListItem(oPerfCounter.CounterName, oPerfCounter.CounterName);
                    if (oPerfCounter.CounterName.ToLower() == sDefaultCounter.ToLower())
                    {
                        oItem.Selected = true;
                    }
                    this.lstCounter.Items.Add(oItem);
                }
                SortListControl(lstCounter);
                if (this.lstCounter.Items.Count < 1)
                    lblMessage.Text = "Failed to load the Counters";
                if ((this.lstCounter.SelectedIndex == -1) && (this.lstCounter.Items.Count > 0))
                    this.lstCounter.SelectedIndex = 0;
            }
        }
        catch (Exception ex)
        {
            lblMessage.Text = Server.HtmlEncode(ex.Message);
        }
    }

    /// <summary>
    /// Rebuilds the bar row of tblData from the session samples and updates the statistic labels.
    /// The first and last cells of row 0 are kept, and the iDataMax bar cells are placed between
    /// them.
    /// </summary>
    private void DrawChart()
    {
        try
        {
            // Clear the cells before draw the chart
            while (tblData.Rows[0].Cells.Count > 2)
            {
                tblData.Rows[0].Cells.RemoveAt(1);
            }

            // Calcuate the high, average and low
            float fHigh = 0;
            List<float> alData = new List<float>();
            if (Session[sTagSession_ChartData] != null)
            {
                alData = (List<float>) Session[sTagSession_ChartData];
            }
            if (Session[sTagSession_DataHigh] != null)
            {
                // Starting from the stored maximum stops the scale from shrinking when the highest
                // sample scrolls out of the list.
                fHigh = (float)Session[sTagSession_DataHigh];
            }

            float fDataHigh = 0;
            // bFirst lets the first sample seed the low, since fDataLow starts at 0.
            bool bFirst = false;
            float fDataLow = 0;
            float fDataAverage = 0;
            foreach (float fValue in alData)
            {
                if (fValue > fHigh)
                {
                    fHigh = fValue;
                }
                if (fValue > fDataHigh)
                {
                    fDataHigh = fValue;
                }
                if ((fValue < fDataLow) || (bFirst == false))
                {
                    bFirst = true;
                    fDataLow = fValue;
                }
                fDataAverage += fValue;
            }
            if (alData.Count > 0)
            {
                fDataAverage = fDataAverage / alData.Count;
            }

            // Stored back, so the next drawing scales against at least this value.
            Session[sTagSession_DataHigh] = fHigh;

            // Show statistic
            if (alData.Count > 0)
            {
                lblLast.Text = FormatNumber(alData[alData.Count - 1]);
            }
            else
            {
                lblLast.Text = "0.00";
            }
            lblAverage.Text = FormatNumber(fDataAverage);
            lblHigh.Text = FormatNumber(fDataHigh);
            lblLow.Text = FormatNumber(fDataLow);
            lblPoints.Text = alData.Count.ToString();

            // Both cells show the scale maximum, the value that a full-height bar stands for.
            cellMax1.Text = FormatNumber(fHigh);
            cellMax2.Text = FormatNumber(fHigh);

            // Draw the chart
            int iCount = 0;
            for (int i = 0; i < iDataMax; i++)
            {
                TableCell oCell = new TableCell();
                oCell.HorizontalAlign = HorizontalAlign.Center;
                oCell.VerticalAlign = VerticalAlign.Bottom;
                oCell.RowSpan = 2;
                bool bDraw = false;
                int iHeight = 1;
                int iCol = 0;
                if (iCount < alData.Count)
                {
                    bDraw = true;
                    // Height and colour scale against fHigh. For example, fHigh 80, a sample of 40
                    // and a table height of 200 give a 100 px bar and an iCol of 127.
                    iHeight = (int)(alData[iCount] / fHigh * tblData.Height.Value);
                    iCol = (int)(alData[iCount] / fHigh * 255);
                }
                if (iHeight < 1)
                {
                    iHeight = 1;
                }
                if (iCol < 1)
                {
                    iCol = 1;
                }

                // iCol becomes the red byte and 255 minus iCol the blue byte, so bars run from
                // blue when low to red at the maximum; an iCol of 127 gives 7f0080. Columns
                // without data are white and 1 px high.
                string sColor = iCol.ToString("x2");
                int iBkColor = 255 - iCol;
                string sBkColor = iBkColor.ToString("x2");
                string sBgColor = sColor + "00" + sBkColor;
                if (bDraw == false)
                {
                    sBgColor = "ffffff";
                }

                oCell.Text = "<div style=\"background-color:#" + sBgColor + "; height:" + iHeight.ToString() + "px; width:3px;\"></div>";
                // Data cells are inserted just before the last cell, which keeps them in order,
                // while empty cells are inserted at index 1, ahead of all bars. With 3 samples the
                // row ends up as 247 empty columns followed by the 3 bars, so the newest sample is
                // at the right.
                if (iCount < alData.Count)
                {
                    tblData.Rows[0].Cells.AddAt(tblData.Rows[0].Cells.Count - 1, oCell);
                }
                else
                {
                    tblData.Rows[0].Cells.AddAt(1, oCell);
                }
                iCount++;
            }
        }
        catch (Exception ex)
        {
            lblMessage.Text = ex.Message;
        }
    }

    /// <summary>
    /// Appends one sample to the session list and drops the oldest when iDataMax are already
    /// stored. At 250 samples the count stays at 250 and the chart scrolls left.
    /// </summary>
    private void AddChartPoint(float fValue)
    {
        try
        {
            List<float> alData = new List<float>();
            if (Session[sTagSession_ChartData] != null)
            {
                alData = (List<float>)Session[sTagSession_ChartData];
            }
            if (alData.Count >= iDataMax)
            {
                alData.RemoveAt(0);
            }
            alData.Add(fValue);

            // Assigned back so that a newly created list is stored when the session held none.
            Session[sTagSession_ChartData] = alData;
        }
        catch (Exception ex)
        {
            lblMessage.Text = ex.Message;
        }
    }

    /// <summary>
    /// Rebuilds the instances and counters and discards the cached counter; the sample list is
    /// kept, so the redraw still shows the earlier data.
    /// </summary>
    protected void lstCategory_SelectedIndexChanged(object sender, EventArgs e)
    {
        Session[sTagSession_PerfCounter] = null;
        LoadInstances("");
        this.DrawChart();
    }

    protected void lstInstance_SelectedIndexChanged(object sender, EventArgs e)
    {
        Session[sTagSession_PerfCounter] = null;
        LoadCounters("");
        this.DrawChart();
    }

    protected void lstCounter_SelectedIndexChanged(object sender, EventArgs e)
    {
        Session[sTagSession_PerfCounter] = null;
        this.DrawChart();
    }

    /// <summary>
    /// Takes one sample of the selected counter and redraws the chart. The counter object is kept
    /// in the session between timer ticks, and a new one is built only after a selection change has
    /// set it to null.
    /// </summary>
    private void LoadData()
    {
        try
        {
            if ((lstCategory.SelectedValue.Length > 0) && (lstCounter.SelectedValue.Length > 0))
            {
                oPerfCounter = (PerformanceCounter)Session[sTagSession_PerfCounter];
                if (oPerfCounter == null)
                {
                    if (sMachineNameOrIP.Length > 0)
                    {
                        oPerfCounter = new PerformanceCounter(lstCategory.SelectedValue, lstCounter.SelectedValue, lstInstance.SelectedValue, sMachineNameOrIP);
                    }
                    else
                    {
                        // Without a machine name, the local counter is opened read-only.
                        oPerfCounter = new PerformanceCounter(lstCategory.SelectedValue, lstCounter.SelectedValue, lstInstance.SelectedValue, true);
                    }
                }
                Session[sTagSession_PerfCounter] = oPerfCounter;

                // For rate counters, NextValue works from the previous sample taken by the same
                // object, which is why that object is reused across ticks.
                AddChartPoint(oPerfCounter.NextValue());
                this.DrawChart();
            }
        }
        catch (Exception ex)
        {
            lblMessage.Text = Server.HtmlEncode(ex.Message);
        }
    }

    /// <summary>
    /// Locks the selection controls while sampling and takes a first sample, which creates and
    /// caches the counter. It then clears the samples and the running maximum so the chart starts
    /// empty.
    /// </summary>
    private void Start()
    {
        this.tmrRefresh.Enabled = true;
        txtName.Enabled = false;
        btnLoadCounters.Enabled = false;
        lstCategory.Enabled = false;
        lstCounter.Enabled = false;
        lstInstance.Enabled = false;

        this.btnStop.Enabled = true;
        this.btnStart.Enabled = false;
        this.LoadData();

        Session[sTagSession_ChartData] = null;
        Session[sTagSession_DataHigh] = null;
        this.DrawChart();
    }

    /// <summary>
    /// Stops the timer and unlocks the inputs; the samples and the cached counter stay in the
    /// session.
    /// </summary>
    private void Stop()
    {
        this.tmrRefresh.Enabled = false;
        txtName.Enabled = true;
        btnLoadCounters.Enabled = true;
        lstCategory.Enabled = true;
        lstCounter.Enabled = true;
        lstInstance.Enabled = true;

        this.btnStop.Enabled = false;
        this.btnStart.Enabled = true;
        this.DrawChart();
    }

    protected void tmrRefresh_Tick(object sender, EventArgs e)
    {
        LoadData();
    }

    protected void btnStart_Click(object sender, EventArgs e)
    {
        Start();
    }

    protected void btnStop_Click(object sender, EventArgs e)
    {
        Stop();
    }

    /// <summary>
    /// Clears the samples and the running maximum without touching the timer, so a running chart
    /// restarts from empty and rescales.
    /// </summary>
    protected void btnClear_Click(object sender, EventArgs e)
    {
        Session[sTagSession_ChartData] = null;
        Session[sTagSession_DataHigh] = null;
        this.DrawChart();
    }

    /// <summary>
    /// Each preset stops sampling, reruns the cascade with named defaults and starts again.
    /// LoadCategories already reloads instances and counters with no defaults, so the explicit
    /// calls repeat those loads with the preset names. A name that is not found falls back to the
    /// first item.
    /// </summary>
    protected void btnProcessor_Click(object sender, EventArgs e)
    {
        Stop();
        this.LoadCategories("Processor");
        this.LoadInstances("_Total");
        this.LoadCounters("% Processor Time");
        Start();
    }

    protected void btnMemory_Click(object sender, EventArgs e)
    {
        Stop();
        this.LoadCategories("Memory");
        this.LoadInstances("");
        this.LoadCounters("Committed Bytes");
        Start();
    }

    protected void btnHardDrive_Click(object sender, EventArgs e)
    {
        Stop();
        this.LoadCategories("LogicalDisk");
        this.LoadInstances("C:");
        this.LoadCounters("Free Megabytes");
        Start();
    }

    protected void btnNetwork_Click(object sender, EventArgs e)
    {
        Stop();
        this.LoadCategories("Network Interface");
        // This adapter name exists only on some machines; elsewhere the first adapter in sorted
        // order is chosen.
        this.LoadInstances("Intel 21140-Based PCI Fast Ethernet Adapter [Generic]");
        this.LoadCounters("Bytes Sent/sec");
        Start();
    }

    protected void btnHDRead_Click(object sender, EventArgs e)
    {
        Stop();
        this.LoadCategories("PhysicalDisk");
        this.LoadInstances("0 C:");
        this.LoadCounters("Disk Read Bytes/sec");
        Start();
    }

    protected void btnHDWrite_Click(object sender, EventArgs e)
    {
        Stop();
        this.LoadCategories("PhysicalDisk");
        this.LoadInstances("0 C:");
        this.LoadCounters("Disk Write Bytes/sec");
        Start();
    }

    /// <summary>
    /// Reloads the categories for the machine name now in txtName, which Page_Load has already
    /// read.
    /// </summary>
    protected void btnLoadCounters_Click(object sender, EventArgs e)
    {
        Stop();
        this.LoadCategories("");
        this.DrawChart();
    }

    /// <summary>
    /// All numbers will formart to 2 decimal places
    /// </summary>
    private string FormatNumber(object oValue)
    {
        // Two decimals with thousands grouping in the current culture. The 0 before the point
        // keeps a leading zero, so 1234567.891 gives 1,234,567.89 and 0 gives 0.00.
        return (String.Format("{0:###,###,###,###,###,##0.00}", oValue));
    }

    /// <summary>
    /// Orders list items by their display text with string.CompareTo, which compares by the current
    /// culture.
    /// </summary>
    private class CompareSortListControlText : IComparer
    {
        public int Compare(object o1, object o2)
        {
            ListItem oListItem1 = (ListItem)o1;
            ListItem oListItem2 = (ListItem)o2;

            return (oListItem1.Text.CompareTo(oListItem2.Text));
        }
    }

    /// <summary>
    /// Sort the items in list control
    /// </summary>
    private void SortListControl(ListControl oControl)
    {
        // Nothing to sort with one item or none.
        if (oControl.Items.Count <= 1)
            return;

        System.Collections.ArrayList oArrayList = new System.Collections.ArrayList();
        foreach (ListItem oItem in oControl.Items)
        {
            oArrayList.Add(oItem);
        }
        // The same ListItem objects are added back, so their values and Selected flags survive the
        // sort.
        oArrayList.Sort(new CompareSortListControlText());

        oControl.Items.Clear();
        foreach (ListItem oItem in oArrayList)
        {
            oControl.Items.Add(oItem);

        }
    }
    #endregion Methods
}

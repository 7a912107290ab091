<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="_Default.cs" Inherits="_Default" EnableEventValidation="false" %>

<!DOCTYPE html PUBLIC "-//W3C//DTD XHTML 1.1//EN" "http://www.w3.org/TR/xhtml11/DTD/xhtml11.dtd">
<html xmlns="http://www.w3.org/1999/xhtml">
<head runat="server">
    <title>Web Performance Monitor</title>
    <link rel="stylesheet" type="text/css" href="StyleSheet.css" />
</head>
<body>
    <form id="form1" runat="server">
        <asp:ScriptManager ID="ScriptManager1" runat="server" EnablePartialRendering="true" />
        <div align="left">
			
		</div>
		
		<asp:UpdatePanel ID="pnlAjax" runat="server" UpdateMode="Always">
			<ContentTemplate>
				<div align="center">
				    <asp:Label ID="lblMessage" runat="server" Text="" ForeColor="Red"></asp:Label>
					<asp:Timer runat="server" ID="tmrRefresh" 
						Interval="1000" Enabled="false" 
						ontick="tmrRefresh_Tick" />
			
	        
						<table width="705px" align="left">	
						<tr><td valign="top">						
						<table width="100%" cellpadding="0" cellspacing="0" class="ContentControl">
							<tr>
							    <td valign="top" align="left">
    				                Server Name: <asp:TextBox ID="txtName" runat="server" Text="" CssClass="ContentControl" style="width:125px;"></asp:TextBox>&nbsp;<asp:Button ID="btnLoadCounters" runat="server" Text="Load Counters for this Host" 
						                onclick="btnLoadCounters_Click" style="width:150px;" CssClass="btnNormal" /><br/>
						                <br/><br/>
						                <asp:DropDownList ID="lstCategory" runat="Server" CssClass="ContentControl" 
							                AutoPostBack="True" onselectedindexchanged="lstCategory_SelectedIndexChanged" ></asp:DropDownList><br/>
							            <asp:DropDownList ID="lstInstance" runat="Server" CssClass="ContentControl" 
							                AutoPostBack="True" onselectedindexchanged="lstInstance_SelectedIndexChanged" ></asp:DropDownList><br/>
							            <asp:DropDownList ID="lstCounter" runat="Server" CssClass="ContentControl" 
							                AutoPostBack="True" onselectedindexchanged="lstCounter_SelectedIndexChanged" ></asp:DropDownList><br/>
							            <br/>
							            <asp:Button ID="btnStart" runat="server" Text="Start" onclick="btnStart_Click" style="width:60px;" CssClass="btnNormal" />&nbsp;
							            <asp:Button ID="btnStop" runat="server" Text="Stop" onclick="btnStop_Click" Enabled="false" CssClass="btnNormal" style="width:60px;" />&nbsp;
							            <asp:Button ID="btnClear" runat="server" Text="Clear" onclick="btnClear_Click" CssClass="btnNormal" style="width:60px;" />
						            </td>
						            <td align="right" valign="top" width="50%">
							            <asp:Button ID="btnProcessor" runat="server" onclick="btnProcessor_Click" Text="CPU Usage" CssClass="btnNormal" /><br/>
							            <asp:Button ID="btnMemory" runat="server" onclick="btnMemory_Click" Text="Memory Usage" CssClass="btnNormal" /><br/>
							            <asp:Button ID="btnHardDrive" runat="server" onclick="btnHardDrive_Click" Text="C: MB Free" CssClass="btnNormal" /><br/>
							            <asp:Button ID="btnHDRead" runat="server" onclick="btnHDRead_Click" Text="C: Read Bytes/sec" CssClass="btnNormal" /><br/>
							            <asp:Button ID="btnHDWrite" runat="server" onclick="btnHDWrite_Click" Text="C: Write Bytes/sec" CssClass="btnNormal" /><br/>
							            <asp:Button ID="btnNetwork" runat="server" onclick="btnNetwork_Click" Text="Network Bytes Sent/sec" CssClass="btnNormal" />
						            </td>
						        </tr>
						        <tr>
						            <td valign="top" align="right"><b>Last:</b></td>
						            <td valign="top" align="left"><asp:Label ID="lblLast" runat="server" Text="0.00"></asp:Label></td>
						            <td valign="top" align="right" width="150"><b>High:</b></td>
						            <td valign="top" align="left" width="150"><asp:Label ID="lblHigh" runat="server" Text="0.00"></asp:Label></td>
						        </tr>
						        <tr>
						            <td valign="top" align="right"><b>Average:</b></td>
						            <td valign="top" align="left"><asp:Label ID="lblAverage" runat="server" Text="0.00"></asp:Label></td>
						            <td valign="top" align="right"><b>Low:</b></td>
						            <td valign="top" align="left"><asp:Label ID="lblLow" runat="server" Text="0.00"></asp:Label></td>
						        </tr>
						        <tr>
						            <td valign="top" align="center" colspan="2">
						                <asp:UpdateProgress ID="UpdateProgress1" runat="server" DisplayAfter="0" Visible="true">
					                        <ProgressTemplate>
					                            <div class="ContentControl" style="font-weight:bold; color:White; background-color:#777777;">Updating...</div>
				                            </ProgressTemplate>
				                        </asp:UpdateProgress>
						            </td>
						            <td valign="top" align="right"><b>Points Collected:</b></td>
						            <td valign="top" align="left"><asp:Label ID="lblPoints" runat="server" Text="0.00"></asp:Label></td>
						        </tr>
						    </table>
						</td></tr>
					</table>
										
					<br/>
					
					<asp:Table ID="tblData" runat="server" CellPadding="0" CellSpacing="0" BorderStyle="None" 
						style="border:solid 1px #777777;" Height="350px" class="ContentControl" EnableViewState="false">
						<asp:TableRow>
							<asp:TableCell ID="cellMax1" HorizontalAlign="Center" VerticalAlign="Top" style="padding:5px; border-right:solid 1px #777777; background-color:#777777; color:#ffffff;">0</asp:TableCell>
							<asp:TableCell ID="cellMax2" HorizontalAlign="Center" VerticalAlign="Top" style="padding:5px; border-left:solid 1px #777777; background-color:#777777; color:#ffffff;">0</asp:TableCell>
						</asp:TableRow>
						<asp:TableRow>
							<asp:TableCell HorizontalAlign="Center" VerticalAlign="Bottom" style="padding:5px; border-right:solid 1px #777777; background-color:#777777; color:#ffffff;">0.00</asp:TableCell>
							<asp:TableCell HorizontalAlign="Center" VerticalAlign="Bottom" style="padding:5px; border-left:solid 1px #777777; background-color:#777777; color:#ffffff;">0.00</asp:TableCell>
						</asp:TableRow>
					</asp:Table>
				</div>
			</ContentTemplate>
		</asp:UpdatePanel>
    </form>
</body>
</html>

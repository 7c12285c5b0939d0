<%@ Page Language="C#" %>
<%@ Register Assembly="GARRETRA.WebParts" Namespace="GARRETRA.WebParts.GARRETRAContentWebPart" TagPrefix="garretra" %>
<%@ Register Assembly="GARRETRA.WebParts" Namespace="GARRETRA.WebParts.GARRETRACentralWebPart" TagPrefix="garretra" %>
<!DOCTYPE html>
<%-- The example web part page: the web parts with their personalized values, as SharePoint's page would place them. --%>
<html>
<head>
    <title>GARRETRA Web Parts</title>
</head>
<body>
    <form id="form1" runat="server">
        <garretra:GARRETRAContentWebPart ID="StoredProcessPart" runat="server" Title="Shipping Status"
            ProfileID="1" ContentType="StoredProcesses" ContentFullPath="/Shared Data/Operations/Shipping Status" />
        <garretra:GARRETRAContentWebPart ID="ReportPart" runat="server" Title="Revenue by Region"
            ProfileID="1" ContentType="BirdReports" ContentFullPath="/Shared Data/Sales/Revenue by Region" ShowComments="true" />
        <garretra:GARRETRACentralWebPart ID="CentralPart" runat="server" Title="GARRETRA Central"
            ProfileID="1" IsFavorites="true" IsListView="false" />
    </form>
</body>
</html>

<%@ Page Language="C#" %>
<%@ Register Assembly="GARRETRA.WebParts" Namespace="GARRETRA.WebParts.GARRETRAContentWebPart" TagPrefix="garretra" %>
<%-- A report part on the profile of the server before Visual Analytics 6.2. --%>
<html>
<body>
    <form id="form1" runat="server">
        <garretra:GARRETRAContentWebPart ID="OlderReportPart" runat="server" Title="Revenue by Region"
            ProfileID="3" ContentType="BirdReports" ContentFullPath="/Shared Data/Sales/Revenue by Region" />
    </form>
</body>
</html>

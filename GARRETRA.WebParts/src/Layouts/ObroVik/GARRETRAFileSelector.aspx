<%@ Page Language="C#" AutoEventWireup="false" Inherits="GARRETRA.WebParts.Layouts.ObroVik.GARRETRAFileSelector" %>
<%@ Register TagPrefix="GARRETRA" Namespace="GARRETRA.WebParts.Utilities" Assembly="GARRETRA.WebParts" %>
<!DOCTYPE html>
<html>
<head>
    <title><%= Localized("FileSelectorTitle") %></title>
    <%-- Postbacks stay in the modal dialog. --%>
    <base target="_self" />
    <script type="text/javascript">
        function GARRETRA_ok() {
            if (GARRETRA_selectResults != null) {
                window.returnValue = GARRETRA_selectResults;
            }
            window.close();
        }
        function GARRETRA_cancel() {
            window.close();
        }
    </script>
</head>
<body>
    <form id="GARRETRAFileSelectorForm" runat="server">
        <asp:Label ID="ErrorLabel" runat="server" ForeColor="Red" Visible="false" />
        <div style="height:320px; overflow:auto;">
            <%-- Every expand posts back, so a folder is filled on the server and its nodes kept in view state. --%>
            <GARRETRA:ExtendedTreeView ID="FileTree" runat="server" ExpandDepth="0" EnableClientScript="false"
                PopulateNodesFromClient="false" SelectedNodeStyle-Font-Bold="true" OnTreeNodePopulate="FileTree_TreeNodePopulate" />
        </div>
        <div style="text-align:right;">
            <input type="button" value="<%= Localized("FileSelectorOK") %>" onclick="GARRETRA_ok();" />
            <input type="button" value="<%= Localized("FileSelectorCancel") %>" onclick="GARRETRA_cancel();" />
        </div>
    </form>
</body>
</html>

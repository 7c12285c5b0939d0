<%@ Page Language="C#" %>
<%@ Import Namespace="System.Collections.Generic" %>
<%@ Import Namespace="System.Reflection" %>
<%@ Register Assembly="GARRETRA.WebParts" Namespace="GARRETRA.WebParts.GARRETRAContentWebPart" TagPrefix="garretra" %>
<!DOCTYPE html>
<%-- The example dashboard page. Mono's own runner of page tasks casts a task's IAsyncResult.AsyncState to PageAsyncTask, but the part hands its delegate there, as .NET allows, and the worker dies; so the placeholder after the part does the host's part: it begins each registered task, waits for it and ends it. --%>
<script runat="server">
    void RunPageTasks(object sender, EventArgs e)
    {
        var tasks = (List<PageAsyncTask>)typeof(Page).GetField("parallelTasks", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(this);
        if (tasks == null)
        {
            return;
        }
        foreach (PageAsyncTask task in tasks)
        {
            IAsyncResult result = task.BeginHandler(this, EventArgs.Empty, null, task.State);
            result.AsyncWaitHandle.WaitOne();
            task.EndHandler(result);
        }
        tasks.Clear();
    }
</script>
<html>
<head>
    <title>GARRETRA Web Parts: dashboard</title>
</head>
<body>
    <form id="form1" runat="server">
        <garretra:GARRETRAContentWebPart ID="DashboardPart" runat="server" Title="Sales Overview"
            ProfileID="1" ContentType="Dashboards" ContentFullPath="/Shared Data/Sales/Sales Overview" />
        <asp:PlaceHolder ID="PageTasks" runat="server" OnPreRender="RunPageTasks" />
    </form>
</body>
</html>

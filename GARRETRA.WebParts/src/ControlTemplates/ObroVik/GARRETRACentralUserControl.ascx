<%@ Control Language="C#" AutoEventWireup="false" Inherits="GARRETRA.WebParts.ControlTemplates.ObroVik.GARRETRACentralUserControl" %>
<%-- The Central web part's view: favourites (groups as folders, with a breadcrumb) or recent reports, as a list or as tiles. --%>
<style type="text/css">
    .garretraCentralTile { display: inline-block; width: 140px; margin: 4px; vertical-align: top; text-align: center; }
    .garretraCentralTile .garretraCentralImage { display: block; width: 120px; height: 90px; margin: 0 auto 2px auto; }
    .garretraCentralListItem { margin: 3px 0; }
    .garretraCentralListItem .garretraCentralImage { width: 32px; height: 24px; vertical-align: middle; }
    .garretraCentralDetails { color: #666666; font-size: smaller; }
</style>
<div class="garretraCentralHeader">
    <asp:LinkButton ID="FavoritesButton" runat="server" OnClick="FavoritesButton_Click" /> |
    <asp:LinkButton ID="RecentButton" runat="server" OnClick="RecentButton_Click" />
    &nbsp;&nbsp;
    <asp:LinkButton ID="ListViewButton" runat="server" OnClick="ListViewButton_Click" /> |
    <asp:LinkButton ID="TileViewButton" runat="server" OnClick="TileViewButton_Click" />
</div>
<asp:Repeater ID="BreadCrumbRepeater" runat="server" OnItemCommand="BreadCrumbRepeater_ItemCommand">
    <HeaderTemplate><div class="garretraCentralBreadCrumb"></HeaderTemplate>
    <ItemTemplate><asp:LinkButton ID="BreadCrumbButton" runat="server" Text='<%# HttpUtility.HtmlEncode((string)Container.DataItem) %>' /></ItemTemplate>
    <SeparatorTemplate> &gt; </SeparatorTemplate>
    <FooterTemplate></div></FooterTemplate>
</asp:Repeater>
<asp:Label ID="ErrorLabel" runat="server" CssClass="garretraErrorDiv" Visible="false" EnableViewState="false" />
<asp:Repeater ID="ItemsRepeater" runat="server" OnItemCommand="ItemsRepeater_ItemCommand">
    <ItemTemplate>
        <div class="<%# IsListView ? "garretraCentralListItem" : "garretraCentralTile" %>">
            <asp:LinkButton ID="FolderButton" runat="server" Visible='<%# Item(Container).IsContentFolder %>' CommandName="OpenFolder"
                CommandArgument='<%# Item(Container).SBIP %>'><img class="garretraCentralImage" src="<%# HttpUtility.HtmlAttributeEncode(Item(Container).ThumbnailPath) %>" alt="" /><%# HttpUtility.HtmlEncode(Item(Container).ContentTitle) %></asp:LinkButton>
            <asp:PlaceHolder ID="ReportHolder" runat="server" Visible='<%# !Item(Container).IsContentFolder %>'>
                <a href="<%# HttpUtility.HtmlAttributeEncode(Item(Container).ViewerUrl ?? Item(Container).ShareUrl) %>" target="_blank"><img class="garretraCentralImage" src="<%# HttpUtility.HtmlAttributeEncode(Item(Container).ThumbnailPath) %>" alt="" /><%# HttpUtility.HtmlEncode(Item(Container).ContentTitle) %></a>
                <asp:ImageButton ID="FavoriteButton" runat="server" CommandName='<%# Item(Container).IsFavorite ? "RemoveFromFavorites" : "AddToFavorites" %>'
                    CommandArgument='<%# Item(Container).SBIP %>' ImageUrl='<%# Item(Container).FavoriteImagePath %>'
                    ToolTip='<%# Item(Container).FavoriteImageToolTip %>' AlternateText='<%# Item(Container).FavoriteImageToolTip %>' />
            </asp:PlaceHolder>
            <asp:PlaceHolder ID="DetailsHolder" runat="server" Visible='<%# IsListView %>'>
                <div class="garretraCentralDetails"><%# HttpUtility.HtmlEncode(Details(Item(Container))) %></div>
            </asp:PlaceHolder>
        </div>
    </ItemTemplate>
</asp:Repeater>

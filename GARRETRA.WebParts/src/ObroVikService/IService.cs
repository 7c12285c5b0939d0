namespace GARRETRA.WebParts.ObroVikService {
    using System;
    
    /// <summary>
    /// This interface defines the operation(s) service.
    /// </summary>
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="ObroVikService.IService")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public interface IService {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IService/ParsePath", ReplyAction="http://tempuri.org/IService/ParsePathResponse")]
        System.Collections.Generic.List<string> ParsePath(out string errorMessage, string path);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IService/GetFolderInfo", ReplyAction="http://tempuri.org/IService/GetFolderInfoResponse")]
        GARRETRA.WebParts.ObroVikService.FolderInfo GetFolderInfo(out string errorMessage, GARRETRA.WebParts.ObroVikService.ConnectionInfo connectionInfo, string path, GARRETRA.WebParts.ObroVikService.FolderInfo.FileTypes filter);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IService/GetSoftwareComponentURI", ReplyAction="http://tempuri.org/IService/GetSoftwareComponentURIResponse")]
        string GetSoftwareComponentURI(out string errorMessage, GARRETRA.WebParts.ObroVikService.ConnectionInfo connectionInfo, string component);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IService/GetSoftwareComponentName", ReplyAction="http://tempuri.org/IService/GetSoftwareComponentNameResponse")]
        string GetSoftwareComponentName(out string errorMessage, GARRETRA.WebParts.ObroVikService.ConnectionInfo connectionInfo, string directive, string minVer);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IService/GetSoftwareComponentURIMinVer", ReplyAction="http://tempuri.org/IService/GetSoftwareComponentURIMinVerResponse")]
        string GetSoftwareComponentURIMinVer(out string errorMessage, GARRETRA.WebParts.ObroVikService.ConnectionInfo connectionInfo, string directive, string minVer);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IService/GetOneTimePassword", ReplyAction="http://tempuri.org/IService/GetOneTimePasswordResponse")]
        string GetOneTimePassword(out string errorMessage, ref GARRETRA.WebParts.ObroVikService.ConnectionInfo connectionInfo);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IService/TestConnection", ReplyAction="http://tempuri.org/IService/TestConnectionResponse")]
        bool TestConnection(GARRETRA.WebParts.ObroVikService.ConnectionInfo connectionInfo);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IService/ConfirmObjectExists", ReplyAction="http://tempuri.org/IService/ConfirmObjectExistsResponse")]
        bool ConfirmObjectExists(out string errorMessage, GARRETRA.WebParts.ObroVikService.ConnectionInfo connectionInfo, string fullPath, GARRETRA.WebParts.ObroVikService.FolderInfo.FileTypes type);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IService/ShowThumbnails", ReplyAction="http://tempuri.org/IService/ShowThumbnailsResponse")]
        bool ShowThumbnails(out string errorMessage, GARRETRA.WebParts.ObroVikService.ConnectionInfo connectionInfo);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IService/GetContentInfo", ReplyAction="http://tempuri.org/IService/GetContentInfoResponse")]
        GARRETRA.WebParts.ObroVikService.ContentInfo GetContentInfo(out string errorMessage, GARRETRA.WebParts.ObroVikService.ConnectionInfo connectionInfo, string contentSBIP, GARRETRA.WebParts.ObroVikService.FolderInfo.FileTypes fileType);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IService/GetSharedUrl", ReplyAction="http://tempuri.org/IService/GetSharedUrlResponse")]
        string GetSharedUrl(out string errorMessage, GARRETRA.WebParts.ObroVikService.ConnectionInfo connectionInfo, string fullSbip);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IService/GetFavorites", ReplyAction="http://tempuri.org/IService/GetFavoritesResponse")]
        GARRETRA.WebParts.ObroVikService.VAFavoriteInfo GetFavorites(out string errorMessage, GARRETRA.WebParts.ObroVikService.ConnectionInfo connectionInfo, string folderGroupSBIP);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IService/IsFavorite", ReplyAction="http://tempuri.org/IService/IsFavoriteResponse")]
        System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<string, bool>> IsFavorite(out string errorMessage, GARRETRA.WebParts.ObroVikService.ConnectionInfo connectionInfo, System.Collections.Generic.List<string> ReportList);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IService/AddToFavorites", ReplyAction="http://tempuri.org/IService/AddToFavoritesResponse")]
        GARRETRA.WebParts.ObroVikService.VATResponse AddToFavorites(out string errorMessage, GARRETRA.WebParts.ObroVikService.ConnectionInfo connectionInfo, string favoriteSBIP, string favFolderSBIP);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IService/RemoveFromFavorites", ReplyAction="http://tempuri.org/IService/RemoveFromFavoritesResponse")]
        GARRETRA.WebParts.ObroVikService.VATResponse RemoveFromFavorites(out string errorMessage, GARRETRA.WebParts.ObroVikService.ConnectionInfo connectionInfo, string favoriteSBIP, string favFolderSBIP);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IService/GetHistory", ReplyAction="http://tempuri.org/IService/GetHistoryResponse")]
        System.Collections.Generic.List<GARRETRA.WebParts.ObroVikService.VAReportInfo> GetHistory(out string errorMessage, GARRETRA.WebParts.ObroVikService.ConnectionInfo connectionInfo);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IService/GetThumbnail", ReplyAction="http://tempuri.org/IService/GetThumbnailResponse")]
        System.IO.Stream GetThumbnail(GARRETRA.WebParts.ObroVikService.ConnectionInfo connectionInfo, string sbip);
    }
}

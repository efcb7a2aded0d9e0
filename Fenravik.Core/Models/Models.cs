using Fenravik.Core.Enums;

namespace Fenravik.Core.Models
{
    public class ClientMetadataModel
    {
        public string Version { get; set; } = string.Empty;

        public string PartnerCode { get; set; } = string.Empty;
    }
}

namespace Fenravik.Core.Models.Request.MetaData
{
    /// <summary>
    /// Base of the event details that LogHelper writes with an event.
    /// </summary>
    public abstract record MetaDataModel;

    public record MetaDataInstallCompleteModel(bool CheckAdAgreement, string BaStatus, string ErrorMessage) : MetaDataModel;

    public record MetaDataUpdateCompleteModel(string RelatedBundleVersion, bool CheckAdAgreement, string BaStatus, string ErrorMessage) : MetaDataModel;

    public record MetaDataCoreFeatureEzFinderModel(TriggerSourceEnum TriggerSource) : MetaDataModel;
}

namespace Fenravik.Core.Models.Response
{
    /// <summary>
    /// The update information that the updater saves after asking for the latest version.
    /// </summary>
    public class ResponseGetUpdatorModel
    {
        public UpdateModeEnum Update_mode { get; set; }

        public string Latest_version { get; set; } = string.Empty;
    }
}

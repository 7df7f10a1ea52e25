// Stand-in for NetOffice.OfficeApi and the Word enums of NetOffice.WordApi: only the types and members that the add-in and the host use.
namespace NetOffice.OfficeApi
{
    public interface IRibbonExtensibility
    {
        string GetCustomUI(string RibbonID);
    }

    public interface IRibbonControl
    {
        string Id { get; }
        string Tag { get; }
    }
}

namespace NetOffice.OfficeApi.Enums
{
    public enum MsoShapeType { msoShapeTypeMixed = -2, msoTextBox = 17 }
}

namespace NetOffice.WordApi.Enums
{
    public enum WdSelectionType { wdNoSelection = 0, wdSelectionIP = 1, wdSelectionNormal = 2 }

    public enum WdFieldType { wdFieldEmpty = -1, wdFieldMergeField = 59, wdFieldIncludePicture = 67 }

    public enum WdOpenFormat { wdOpenFormatAuto = 0 }

    public enum WdMailMergeDestination { wdSendToNewDocument = 0 }

    public enum WdSaveFormat { wdFormatXMLDocument = 12 }

    public enum WdCollapseDirection { wdCollapseEnd = 0, wdCollapseStart = 1 }
}

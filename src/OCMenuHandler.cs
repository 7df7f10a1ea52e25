/*
 * Builds the Ribbon markup by wrapping the ribbon contents of the parsed request info in a
 * customUI root whose onLoad callback is OnLoadRibonUI.
 */
namespace OfficeConnectorClient
{
    class OCMenuHandler
    {
        private OCAddin addin;
        public OCMenuHandler(OCAddin addin)
        {
            this.addin = addin;
        }
        public string getRibbonXML()
        {
            return "<?xml version=\"1.0\" encoding=\"utf-8\" ?><customUI xmlns = \"http://schemas.microsoft.com/office/2006/01/customui\" onLoad=\"OnLoadRibonUI\">" +  this.addin.request.requestInfo.ribbonUIContents.ToString() + "</customUI>";
        }
    }
}

// Stand-in for SharePoint's Microsoft.SharePoint.WebControls.BaseFieldControl: the control that
// renders a field (SPField.FieldRenderingControl).
using System.Web.UI;

namespace Microsoft.SharePoint.WebControls
{
    public class BaseFieldControl : Control
    {
    }
}

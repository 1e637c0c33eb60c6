// The parameter editor's form that the view-sync delegates in ItemDefine.cs hand on.
using System.Windows.Forms;
namespace ParamEditor
{
    public class FormOrg : Form
    {
    }
}

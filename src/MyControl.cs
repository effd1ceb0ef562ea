/*
 * Base user control adding an overridable ControlFocus hook that does nothing by default.
 */
using System.Windows.Forms;
namespace SkyBook
{
    public class MyControl : UserControl
    {
        public MyControl()
        {
           
        }

        public virtual void ControlFocus(Form f) { }
    }
}

/*
 * Stand in for the accounting program's UI controls used by the tax-form selector: the advisor
 * notification icon, the "What's This?" help provider and the employee lookup box.
 */
using System.ComponentModel;
using System.Windows.Forms;

namespace Sage.Zenvato.UI.Controls
{
    public class AdvisorNotificationIcon : Control
    {
        public bool OnModalWindow { get; set; }
    }

    public class WhatsThisProvider : Component
    {
        public WhatsThisProvider(IContainer container)
        {
            container.Add(this);
        }

        public string FormName { get; set; }

        public void SetWhatsThisEnabled(Control control, bool enabled)
        {
        }

        public void SetWhatsThisID(Control control, int id)
        {
        }
    }

    // the employee lookup: here a box where the employee ID is typed
    public class EmployeeSDEControl : TextBox
    {
    }
}

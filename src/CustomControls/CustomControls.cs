/*
 * Empty subclasses of Xamarin.Forms controls that give each control its own type. SquadViewModel
 * holds CustEntry instances for invite e-mails.
 */
using Xamarin.Forms;

namespace MelveLia.CustomControls
{
    public class CustEntry : Entry
    {
    }

    public class CustEditor : Editor
    {
    }

    public class CustPicker : Picker
    {
    }

    public class CustDatePicker : DatePicker
    {
    }

    public class CustTimePicker : TimePicker
    {
    }

    public class AccordianListView : ListView
    {
    }
}

/*
 * Loads and posts the active squad's check-ins over one static HttpClient, and keeps one reminder
 * as a JSON string under the CheckInReminder key in Application.Properties. Network calls share
 * the IsBusy guard, so a call made while another runs returns without doing anything. A post that
 * gets past the guard ends by reloading the list. Every change to a reminder ends in
 * SetCheckInReminder, which writes the whole current Reminder, or in DeleteCheckInReminder;
 * HasReminder tracks which one ran last.
 */
using MelveLia.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace MelveLia.ViewModels
{
    /// <summary>
    /// The squad's check-ins from the back end, and the weekly check-in reminder, which is the
    /// device's own and kept in Application.Properties.
    /// </summary>
    public class RadioCheckViewModel : BaseViewModel
    {
        private ObservableCollection<CheckInModel> _squadCheckIns = new ObservableCollection<CheckInModel>();
        public ObservableCollection<CheckInModel> SquadCheckIns
        {
            get => _squadCheckIns;
            set
            {
                _squadCheckIns = value;
                NotifyPropertyChanged("SquadCheckIns");
            }
        }
        public List<string> DaysOfWeek { get; } = new List<string>();
        private ReminderModel _reminder;
        public ReminderModel Reminder
        {
            get => _reminder;
            set
            {
                _reminder = value;
                NotifyPropertyChanged("Reminder");
            }
        }
        private bool _hasReminder = false;
        public bool HasReminder
        {
            get => _hasReminder;
            set
            {
                _hasReminder = value;
                NotifyPropertyChanged("HasReminder");
            }
        }
        private bool _showNav = true;
        public bool ShowNav
        {
            get => _showNav;
            set
            {
                _showNav = value;
                NotifyPropertyChanged("ShowNav");
            }
        }
        /// <summary>
        /// The field is static, so it is shared by every instance of this class. It is separate
        /// from the clients in the other view models.
        /// </summary>
        private static readonly HttpClient client = new HttpClient();
        public RadioCheckViewModel()
        {
            // Passing only the id token makes it the scheme with no parameter, so requests carry
            // the raw token as the Authorization value. Each new instance overwrites the header
            // for all instances.
            client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue(App.IdToken);
        }
        public async Task LoadSquadCheckins()
        {
            if (IsBusy) return;
            IsBusy = true;
            try
            {
                // App.ActiveSquad must already be set. If it is null, the access throws, the
                // exception is printed, and SquadCheckIns keeps its old value.
                HttpResponseMessage checkinResponse = await client.GetAsync(App.ApiEndpointUrl + "squad/checkin?squad=" + App.ActiveSquad.Guid);
                string responseBody = await checkinResponse.Content.ReadAsStringAsync();
                // Replaces the whole collection, so bindings pick up the new list through the
                // SquadCheckIns notification.
                SquadCheckIns = JsonConvert.DeserializeObject<ObservableCollection<CheckInModel>>(responseBody);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
            finally
            {
                IsBusy = false;
            }
        }
        public async Task SendSquadCheckin()
        {
            if (IsBusy) return;
            IsBusy = true;
            try
            {
                // Serialized as the JSON object {"user": ..., "squad": ...}.
                var parms = new Dictionary<string, string>
                {
                    { "user", App.UserGuid },
                    { "squad", App.ActiveSquad.Guid }
                };
                var jsonContent = JsonConvert.SerializeObject(parms);
                var messageBody = new StringContent(jsonContent, Encoding.UTF8, "application/json");

                HttpResponseMessage checkinResponse = await client.PostAsync(App.ApiEndpointUrl + "squad/checkin", messageBody);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
            finally
            {
                // IsBusy has to be cleared before the reload, or LoadSquadCheckins would find it
                // set and return without loading.
                IsBusy = false;
                await LoadSquadCheckins();
            }
        }
        public void GetCheckinReminder()
        {
            // Cleared first, so a missing key leaves Reminder null and HasReminder false.
            Reminder = null;
            if (Application.Current.Properties.ContainsKey("CheckInReminder"))
            {
                // The stored value is the JSON string that SetCheckInReminder wrote.
                Reminder = JsonConvert.DeserializeObject<ReminderModel>((string)Application.Current.Properties["CheckInReminder"]);
            }
            HasReminder = Reminder != null;
        }
        public void SetCheckInReminder()
        {
            // A null Reminder serializes to "null". GetCheckinReminder then reads that back as
            // null and reports no reminder, even though HasReminder is set true here.
            Application.Current.Properties["CheckInReminder"] = JsonConvert.SerializeObject(Reminder);
            // Not awaited: the in-memory value changes at once, while the write to storage
            // finishes later.
            Application.Current.SavePropertiesAsync();
            HasReminder = true;
        }
        public void DeleteCheckInReminder()
        {
            // Removing a key that is absent just does nothing.
            Application.Current.Properties.Remove("CheckInReminder");
            Application.Current.SavePropertiesAsync();
            HasReminder = false;
            Reminder = null;
        }
        public void EnableCheckInReminder()
        {
            // Does nothing until a reminder has been loaded or assigned.
            if (Reminder != null)
            {
                Reminder.Active = true;
                SetCheckInReminder();
            }
        }
        public void DisableCheckInReminder()
        {
            if (Reminder != null)
            {
                Reminder.Active = false;
                SetCheckInReminder();
            }
        }
    }
}

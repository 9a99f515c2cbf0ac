/*
 * Lists the squads that have invited the current user and lets the user join or decline them.
 * LoadInvitationsCommand fetches the inviting squads into Squads. If there are any,
 * ExecuteLoadSquadMembersCommand then fetches each squad's members and builds one InvitationModel
 * per squad in SquadInvitations. AcceptInvitation and DeclineInvitation post the choice and then
 * reload the list, and UserHasSquad is the check that blocks joining a second squad. The inherited
 * IsBusy flag serializes these steps, so each chained call runs only after a finally block has
 * cleared it.
 */
using Newtonsoft.Json;
using MelveLia.Models;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace MelveLia.ViewModels
{
    class InvitationViewModel : BaseViewModel
    {
        private ObservableCollection<SquadModel> _squads = new ObservableCollection<SquadModel>();
        public ObservableCollection<SquadModel> Squads
        {
            get => _squads;
            set
            {
                _squads = value;
                NotifyPropertyChanged("Squads");
            }
        }
        private ObservableCollection<InvitationModel> _squadInvitations = new ObservableCollection<InvitationModel>();
        public ObservableCollection<InvitationModel> SquadInvitations
        {
            get => _squadInvitations;
            set
            {
                _squadInvitations = value;
                NotifyPropertyChanged("SquadInvitations");
            }
        }
        public Command LoadInvitationsCommand { get; set; }
        /// <summary>
        /// Static and shared by all instances; each constructor resets its Authorization header
        /// from App.IdToken.
        /// </summary>
        private static readonly HttpClient client = new HttpClient();
        public InvitationViewModel()
        {
            client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue(App.IdToken);
            // Wraps the private loader so a view can trigger it through binding.
            LoadInvitationsCommand = new Command(async () => await ExecuteLoadInvitationsCommand());
        }
        private async Task ExecuteLoadInvitationsCommand()
        {
            if (IsBusy) return;
            IsBusy = true;
            try
            {
                // Replaced before the fetch, so a failed load leaves an empty invitation list
                // instead of stale entries.
                SquadInvitations = new ObservableCollection<InvitationModel>();
                HttpResponseMessage messageResponse = await client.GetAsync(App.ApiEndpointUrl + "squad/invitations?user=" + App.UserGuid);
                string responseBody = await messageResponse.Content.ReadAsStringAsync();              
                Squads.Clear();
                // The ?? keeps Squads non-null when the body deserializes to null, so the Count
                // check in finally does not throw.
                Squads = JsonConvert.DeserializeObject<ObservableCollection<SquadModel>>(responseBody) ?? new ObservableCollection<SquadModel>();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
            finally
            {
                IsBusy = false;
                // Members load only after IsBusy is cleared, because the member loader returns at
                // once while the flag is set.
                if (Squads.Count > 0)
                {
                    await ExecuteLoadSquadMembersCommand();
                }
            }
        }
        private async Task ExecuteLoadSquadMembersCommand()
        {
            if (IsBusy) return;
            IsBusy = true;
            // Sends one GET per squad, in Squads order, and turns each response into that squad's
            // member list. An exception on any squad ends the loop, so squads after it get no
            // invitation entry.
            ObservableCollection<SquadMemberModel> squadMembers = new ObservableCollection<SquadMemberModel>();
            try
            {

                foreach (var squad in Squads)
                {
                    HttpResponseMessage messageResponse = await client.GetAsync(App.ApiEndpointUrl + "squad?squad=" + squad.Guid);
                    string responseBody = await messageResponse.Content.ReadAsStringAsync();
                    squadMembers = JsonConvert.DeserializeObject<ObservableCollection<SquadMemberModel>>(responseBody);
                    SquadInvitations.Add(new InvitationModel()
                    {
                        SquadGuid = squad.Guid,
                        SquadName = squad.Name,
                        SquadMembers = squadMembers
                    });
                }    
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
        /// <summary>
        /// Refuses to join when the user already belongs to a squad. Otherwise it posts the join,
        /// makes the squad active once the join is accepted, and reloads the invitations.
        /// </summary>
        public async Task AcceptInvitation(string squadGuid, string userNickname)
        {
            // Returns without joining or reloading while another step is running.
            if (IsBusy) return;
            IsBusy = true;
            bool hasSquad = false;
            try
            {
                // UserHasSquad returns false on its own errors, so an unreachable membership check
                // does not block the join attempt.
                hasSquad = await UserHasSquad();
                if (hasSquad)
                {
                   await App.Current.MainPage.DisplayAlert("Existing Squad", "You are already part of a squad. If you want to join this squad you will need to leave that squad first.", "OK");
                    // Returning here still runs finally, which clears IsBusy but skips the reload
                    // because hasSquad is true.
                    return;
                }

                var parms = new Dictionary<string, string>
                {
                    { "operation", "join" },
                    { "squad", squadGuid },
                    { "user", App.UserGuid },
                    { "nickname", userNickname }
                };
                var jsonContent = JsonConvert.SerializeObject(parms);
                var messageBody = new StringContent(jsonContent, Encoding.UTF8, "application/json");

                HttpResponseMessage messageResponse = await client.PostAsync(App.ApiEndpointUrl + "squad", messageBody);
                // A non-success status throws, so a rejected join never makes the squad active.
                messageResponse.EnsureSuccessStatusCode();

                // Looks the squad up in the already loaded Squads. If the guid is not there,
                // FirstOrDefault passes null to App.SetActiveSquad.
                await App.SetActiveSquad(Squads.Where(x => x.Guid == squadGuid).FirstOrDefault());
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
            finally
            {
                IsBusy = false;
                if (!hasSquad)
                {
                    // The reload runs after both a successful and a failed join.
                    await this.ExecuteLoadInvitationsCommand();
                }
            }
        }
        public async Task DeclineInvitation(string squadGuid)
        {
            if (IsBusy) return;
            IsBusy = true;            
            try
            {
                var parms = new Dictionary<string, string>
                {
                    { "operation", "decline" },
                    { "squad", squadGuid },
                    { "user", App.UserGuid }
                };
                var jsonContent = JsonConvert.SerializeObject(parms);
                var messageBody = new StringContent(jsonContent, Encoding.UTF8, "application/json");

                HttpResponseMessage messageResponse = await client.PostAsync(App.ApiEndpointUrl + "squad", messageBody);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
            finally
            {
                IsBusy = false;             
                // The list is reloaded whatever the response, so a declined squad disappears only
                // once the server stops listing it.
                await this.ExecuteLoadInvitationsCommand();                        
            }
        }
        /// <summary>
        /// Asks the API which squads the user belongs to and returns true when at least one comes
        /// back. It never touches IsBusy, which lets AcceptInvitation call it while holding the
        /// flag. Any exception, including a null result reaching Count, is logged and reported as
        /// false.
        /// </summary>
        public async Task<bool> UserHasSquad()
        {
            ObservableCollection<SquadModel> squads = new ObservableCollection<SquadModel>();
            try
            {
                HttpResponseMessage messageResponse = await client.GetAsync(App.ApiEndpointUrl + "squad?user=" + App.UserGuid);
                string responseBody = await messageResponse.Content.ReadAsStringAsync();
                squads = JsonConvert.DeserializeObject<ObservableCollection<SquadModel>>(responseBody);
                if (squads.Count > 0) 
                {
                    return true;
                }
                return false;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                return false;
            }
        }
    }
}

/*
 * Loads the user's squads, takes the first one as Squad and makes it App's active squad, then
 * loads its members and finds the signed-in user among them. Create, leave, nickname and invite
 * requests all go through PostSquadOperation, which posts JSON to the squad endpoint under the
 * same IsBusy guard as loading. Invite addresses come from the CustEntry controls in
 * ObjSquadEmails. The static HttpClient is shared by all instances and carries App.IdToken as the
 * latest constructor set it.
 */
using MelveLia.CustomControls;
using MelveLia.Models;
using Newtonsoft.Json;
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
    /// <summary>
    /// The user's squad and its members; creates, leaves and invites to squads.
    /// </summary>
    public class SquadViewModel : BaseViewModel
    {
        private SquadModel _squad = new SquadModel();
        public SquadModel Squad
        {
            get => _squad;
            set
            {
                _squad = value;
                NotifyPropertyChanged("Squad");
            }
        }
        private ObservableCollection<SquadMemberModel> _squadMembers = new ObservableCollection<SquadMemberModel>();
        public ObservableCollection<SquadMemberModel> SquadMembers
        {
            get => _squadMembers;
            set
            {
                _squadMembers = value;
                NotifyPropertyChanged("SquadMembers");
            }
        }
        private SquadMemberModel _activeSquadMember = new SquadMemberModel();
        public SquadMemberModel ActiveSquadMember
        {
            get => _activeSquadMember;
            set
            {
                _activeSquadMember = value;
                NotifyPropertyChanged("ActiveSquadMember");
            }
        }
        private bool _noSquads = false;
        public bool NoSquads
        {
            get => _noSquads;
            set
            {
                _noSquads = value;
                NotifyPropertyChanged("NoSquads");
            }
        }
        /// <summary>
        /// Holds the entry controls themselves, not strings; SaveSquadMembers reads each one's
        /// Text.
        /// </summary>
        private ObservableCollection<CustEntry> _objSquadEmails = new ObservableCollection<CustEntry>();
        public ObservableCollection<CustEntry> ObjSquadEmails
        {
            get => _objSquadEmails;
            set
            {
                _objSquadEmails = value;
                NotifyPropertyChanged("ObjSquadEmails");
            }
        }
        public Command LoadSquadsCommand { get; set; }
        public Command<SquadModel> DeleteSquadCommand { get; set; }
        private static readonly HttpClient client = new HttpClient();
        public SquadViewModel()
        {
            // The raw token becomes the Authorization value, and each new instance replaces it on
            // the shared static client.
            client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue(App.IdToken);
            LoadSquadsCommand = new Command(async () => await ExecuteLoadSquadsCommand());
            DeleteSquadCommand = new Command<SquadModel>(async (SquadModel squad) => await ExecuteDeleteSquadCommand(squad));
        }
        public void InitObjSquadEmails()
        {
            // Starts over with a single blank entry, dropping any earlier entries and their text.
            ObjSquadEmails = new ObservableCollection<CustEntry> { new CustEntry() };
        }
        /// <summary>
        /// The user's squad becomes App's active squad and its members fill SquadMembers.
        /// </summary>
        public async Task ExecuteLoadSquadsCommand()
        {
            if (IsBusy) return;
            IsBusy = true;
            try
            {
                HttpResponseMessage squadResponse = await client.GetAsync(App.ApiEndpointUrl + "squad?user=" + App.UserGuid);
                string responseBody = await squadResponse.Content.ReadAsStringAsync();
                var squads = JsonConvert.DeserializeObject<ObservableCollection<SquadModel>>(responseBody);
                NoSquads = squads.Count == 0;
                if (NoSquads)
                {
                    // With no squads, the squad and its members are reset to empty so nothing from
                    // an earlier load remains shown.
                    Squad = new SquadModel();
                    SquadMembers = new ObservableCollection<SquadMemberModel>();
                    return;
                }
                // Only the first squad in the response is used. A user in two squads gets
                // whichever one the back end lists first.
                Squad = squads[0];
                // The squad is made active before its members are requested, so App keeps it even
                // if the members request fails.
                await App.SetActiveSquad(Squad);

                // The same endpoint, queried with squad= instead of user=, returns that squad's
                // members.
                HttpResponseMessage membersResponse = await client.GetAsync(App.ApiEndpointUrl + "squad?squad=" + Squad.Guid);
                responseBody = await membersResponse.Content.ReadAsStringAsync();
                SquadMembers = JsonConvert.DeserializeObject<ObservableCollection<SquadMemberModel>>(responseBody);
                // Falls back to an empty member, so ActiveSquadMember is not set to null when the
                // user is missing from the list.
                ActiveSquadMember = SquadMembers.FirstOrDefault(x => x.UserGuid == App.UserGuid) ?? new SquadMemberModel();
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
        /// Posts the leave request, clears App's active squad, then reloads. If the user is in
        /// another squad, the reload makes it active.
        /// </summary>
        private async Task ExecuteDeleteSquadCommand(SquadModel squad)
        {
            await PostSquadOperation(new Dictionary<string, string>
            {
                { "operation", "leave" },
                { "squad", squad.Guid },
                { "user", App.UserGuid }
            });
            await App.RemoveActiveSquad();
            await ExecuteLoadSquadsCommand();
        }
        /// <summary>
        /// Uses Squad.Guid, so a squad must have been loaded or created first.
        /// </summary>
        public async Task UpdateNickname(string nickname)
        {
            await PostSquadOperation(new Dictionary<string, string>
            {
                { "operation", "nickname" },
                { "squad", Squad.Guid },
                { "user", App.UserGuid },
                { "nickname", nickname }
            });
        }
        /// <summary>
        /// Makes the squad with the user as its first member, makes it active and invites the
        /// e-mails entered.
        /// </summary>
        public async Task SaveSquad(string name, string nickname)
        {
            // The response body is read as the new squad. Its Guid is used both for the active
            // squad and for the invites that follow.
            string responseBody = await PostSquadOperation(new Dictionary<string, string>
            {
                { "operation", "create" },
                { "user", App.UserGuid },
                { "name", name },
                { "nickname", nickname }
            });
            Squad = JsonConvert.DeserializeObject<SquadModel>(responseBody);
            await App.SetActiveSquad(Squad);
            await SaveSquadMembers(Squad);
        }
        public async Task SaveSquadMembers(SquadModel squad)
        {
            foreach (CustEntry obj in ObjSquadEmails)
            {
                if (obj.Text != "" && obj.Text != null)
                {
                    await PostSquadOperation(new Dictionary<string, string>
                    {
                        { "operation", "invite" },
                        { "squad", squad.Guid },
                        { "user", App.UserGuid },
                        { "email", obj.Text }
                    });
                }
            }
        }
        /// <summary>
        /// Returns null without posting when IsBusy is already set, and returns null after printing
        /// any exception. Otherwise it returns the response body whatever the status code.
        /// </summary>
        private async Task<string> PostSquadOperation(Dictionary<string, string> parms)
        {
            if (IsBusy) return null;
            IsBusy = true;
            try
            {
                var jsonContent = JsonConvert.SerializeObject(parms);
                var messageBody = new StringContent(jsonContent, Encoding.UTF8, "application/json");

                // Every operation posts to the same endpoint; the "operation" field tells the back
                // end which one to perform.
                HttpResponseMessage messageResponse = await client.PostAsync(App.ApiEndpointUrl + "squad", messageBody);
                return await messageResponse.Content.ReadAsStringAsync();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                return null;
            }
            finally
            {
                IsBusy = false;
            }
        }
    }
}

/*
 * Keeps a squad's chat log in step with the API and raises smoke alert popups.
 * ExecuteLoadMessagesCommand and GetIncomingMessages both fetch messages for App.ActiveSquad. Each
 * asks only for messages after a sequence number and appends the batch to ChatMessages.
 * GetIncomingMessages also scans the batch for a recent white or red message from another user and
 * pushes a popup for it. ExecuteSendMessageCommand posts ChatText and then calls the load method,
 * so a sent message reaches ChatMessages through the same fetch path. The inherited IsBusy flag
 * keeps the load and send methods from overlapping, and all three use one static HttpClient.
 */
using Newtonsoft.Json;
using MelveLia.Models;
using MelveLia.Views.SmokeViews;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
namespace MelveLia.ViewModels
{
    public class ChatViewModel : BaseViewModel
    {
        /// <summary>
        /// Messages are appended in the order the API returns them, and the last item's Sequence is
        /// used as the cursor for the next load.
        /// </summary>
        private ObservableCollection<ChatModel> _chatMessages = new ObservableCollection<ChatModel>();
        public ObservableCollection<ChatModel> ChatMessages
        {
            get => _chatMessages;
            set
            {
                _chatMessages = value;
                NotifyPropertyChanged("ChatMessages");
            }
        }
        /// <summary>
        /// Holds only the batch from the most recent fetch; each fetch replaces it with the
        /// deserialized response.
        /// </summary>
        private ObservableCollection<ChatModel> _incomingMessages = new ObservableCollection<ChatModel>();
        public ObservableCollection<ChatModel> IncomingMessages
        {
            get => _incomingMessages;
            set
            {
                _incomingMessages = value;
                NotifyPropertyChanged("IncomingMessages");
            }
        }
        private string _chatText = string.Empty;
        public string ChatText
        {
            get => _chatText;
            set
            {
                _chatText = value;
                NotifyPropertyChanged("ChatText");
            }
        }
        public bool RefreshChat { get; set; }
        /// <summary>
        /// One client serves every instance of this class. Each constructor overwrites its
        /// Authorization header with the App.IdToken current at that moment, so the most recently
        /// created instance decides the header for all of them.
        /// </summary>
        private static readonly HttpClient client = new HttpClient();
        public ChatViewModel()
        {
            // The single-argument AuthenticationHeaderValue puts the token in the scheme position,
            // so the header is sent as the bare token with no separate parameter.
            client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue(App.IdToken);
        }
        public async Task ExecuteLoadMessagesCommand()
        {
            // Returns at once while a load or send is running; the caller gets a completed task
            // and no new messages.
            if (IsBusy) return;
            IsBusy = true;
            try
            {
                var getParams = "squad/messages?squad=" + App.ActiveSquad.Guid;

                // With messages already present, only newer ones are requested. Example: if the
                // last Sequence is 42, the query gains "&after=42"; an empty log fetches without
                // the parameter.
                if (ChatMessages.Count > 0)
                {
                    getParams += "&after=" + ChatMessages[ChatMessages.Count - 1].Sequence.ToString();
                }

                // A failure to reach the API or to parse the body is logged by the catch, and
                // ChatMessages keeps what it had, because nothing is appended until
                // deserialization has finished.
                HttpResponseMessage messagesResponse = await client.GetAsync(App.ApiEndpointUrl + getParams);
                string responseMessages = await messagesResponse.Content.ReadAsStringAsync();
                IncomingMessages.Clear();
                IncomingMessages = JsonConvert.DeserializeObject<ObservableCollection<ChatModel>>(responseMessages);
                foreach (ChatModel item in IncomingMessages)
                {
                    ChatMessages.Add(item);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
            finally
            {
                // Cleared in finally so that a failed fetch does not leave later loads and sends
                // returning early.
                IsBusy = false;
            }
        }
        /// <summary>
        /// Takes its cursor from the caller instead of from ChatMessages, and does not check or set
        /// IsBusy. A latestSequence of 0 or less fetches the whole history.
        /// </summary>
        public async Task GetIncomingMessages(int latestSequence)
        {
            // Stays a fresh ChatModel unless a message in the batch qualifies for an alert.
            ChatModel smokeMessage = new ChatModel();
            try
            {
                var getParams = "squad/messages?squad=" + App.ActiveSquad.Guid;

                if (latestSequence > 0)
                {
                    getParams += "&after=" + latestSequence.ToString();
                }

                HttpResponseMessage messagesResponse = await client.GetAsync(App.ApiEndpointUrl + getParams);
                string responseMessages = await messagesResponse.Content.ReadAsStringAsync();
                IncomingMessages.Clear();
                IncomingMessages = JsonConvert.DeserializeObject<ObservableCollection<ChatModel>>(responseMessages);
                foreach (ChatModel item in IncomingMessages)
                {
                    // Every fetched message is appended, alerts included; the switch only decides
                    // which one, if any, becomes a popup.
                    ChatMessages.Add(item);
                    switch (item.MessageType)
                    {
                        case "white":
                        case "red":
                            // A smoke message counts only within 5 minutes of its Created time and
                            // only when another user sent it. Example: Created at 10:00 gives
                            // 10:05, so it qualifies when polled at 10:03 local time and not at
                            // 10:06. A later qualifying message overwrites an earlier one, so the
                            // last one in the batch wins.
                            var messageDate = item.Created;
                            messageDate = messageDate.AddMinutes(5);
                            if (messageDate.ToLocalTime() > DateTime.Now && item.UserGuid != App.UserGuid)
                            {
                                smokeMessage = item;
                            }
                            break;
                        default:
                            break;
                    }
                }

                // At most one popup is pushed per call, for the message chosen in the loop.
                switch (smokeMessage.MessageType)
                {
                    case "white":
                        await PopupNavigation.Instance.PushAsync(new WhiteSmokeAlertPage(smokeMessage), true);
                        break;
                    case "red":
                        // A red popup is shown once per message, its sequence recorded in
                        // App.LastAlertId, so polls that fetch it again do not stack red popups.
                        // White alerts have no such guard.
                        if (App.LastAlertId != smokeMessage.Sequence)
                        {
                            App.LastAlertId = smokeMessage.Sequence;
                            await PopupNavigation.Instance.PushAsync(new RedSmokeAlertPage(smokeMessage), true);
                        }
                        break;
                    default:
                        break;       
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }
        /// <summary>
        /// Posts ChatText to the active squad, clears the input once the post is accepted, then
        /// reloads.
        /// </summary>
        public async Task ExecuteSendMessageCommand()
        {
            // While another load or send is running, the send is skipped entirely, and so is the
            // reload.
            if (IsBusy) return;
            IsBusy = true;
            try
            {
                var parms = new Dictionary<string, string>
                {
                    { "user", App.UserGuid },
                    { "squad", App.ActiveSquad.Guid },
                    { "message", ChatText }
                };
                var jsonContent = JsonConvert.SerializeObject(parms);
                var messageBody = new StringContent(jsonContent, Encoding.UTF8, "application/json");

                HttpResponseMessage messageResponse = await client.PostAsync(App.ApiEndpointUrl + "squad/message", messageBody);
                // Throws on a non-success status, which skips the next line, so the user's text
                // stays in ChatText.
                messageResponse.EnsureSuccessStatusCode();
                ChatText = string.Empty;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
            finally
            {
                IsBusy = false;
                // Runs after IsBusy is cleared, so the load's own busy check passes. It runs
                // whether the post succeeded or failed.
                await this.ExecuteLoadMessagesCommand();
            }
        }
    }
}

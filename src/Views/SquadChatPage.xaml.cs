using System;
using System.Threading.Tasks;
using MelveLia.Models;
using MelveLia.ViewModels;
using MelveLia.Views;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
using Xamarin.Forms.Xaml;

namespace MelveLia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SquadChatPage : ContentPage
    {
        private ChatViewModel vm;
        private static int chatLoop = 0;

        public SquadChatPage()
        {
            InitializeComponent();

            // Set the ViewModel and Title
            BindingContext = vm = new ChatViewModel();
            Title = "Squad Chat";

            // The push flag is cleared so a later normal open is not treated as coming from a
            // notification.
            if(App.LoadFromPush)
            {
                App.LoadFromPush = false;
            }
        }

        void Init()
        {
        }

        void ChatMessage_TextChanged(System.Object sender, TextChangedEventArgs e)
        {
            // The send button is enabled only while the editor holds text.
            if (e.NewTextValue != "")
            {
                SendMessage.Source = "send_chat_active"; SendMessage.IsEnabled = true;
            }
            else
            {
                SendMessage.Source = "send_chat_inactive"; SendMessage.IsEnabled = false;
            }
        }

        private async void SendMessage_Clicked(object sender, EventArgs e)
        {
            try
            {

                await vm.ExecuteSendMessageCommand();

                // The scroll runs only after the send command has finished, so the list includes
                // any message it adds.
                ScrollToLastMessage();
            }
            catch (Exception ex)
            {
                // Failures in send are only logged here, since an exception escaping an async void
                // handler would not be caught by the caller.
                Console.WriteLine(ex.Message);
            }
        }

        private void ScrollToLastMessage()
        {
            if (vm.ChatMessages.Count > 0)
            {
                // Scrolling is skipped on an empty list because there is no last item to target.
                LvChatMessages.ScrollTo(vm.ChatMessages[vm.ChatMessages.Count - 1], ScrollToPosition.Start, false);
            }
        }

        /// <summary>
        /// The flag is app wide, and each start numbers its loop, so only the newest polling loop
        /// runs even across page instances.
        /// </summary>
        public void StartChatTimer()
        {
            // Minor function to stop multiple loops happening 
            if(App.IsChatTimerRunning)
            {
                return; 
            }

            App.IsChatTimerRunning = true;
            RunFiveSecondTimer(++chatLoop);
        }

        private void RunFiveSecondTimer(int loop)
        {
            Device.StartTimer(TimeSpan.FromSeconds(5), () =>
            {
                // See if we are on the page to continue the timer 
                if (App.IsChatTimerRunning && loop == chatLoop)
                {
                    // The load runs off the UI thread; any change to ChatMessages or the list view
                    // goes back through BeginInvokeOnMainThread below.
                    Task.Factory.StartNew(async () =>
                    {
                        await vm.ExecuteLoadMessagesCommand();

                        // Perform your delayed UX changes...
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            if (vm.ChatMessages.Count > 0)
                            {
                                // Add 5 minutes to the last sent message
                                var timeLimit = vm.ChatMessages[vm.ChatMessages.Count - 1].Created;

                                // The cutoff is the last message's Created plus five minutes, e.g.
                                // a message at 10:00 keeps the five second cadence until 10:05.
                                timeLimit = timeLimit.AddMinutes(5);

                                // See if we have passed 5 minutes of the last message
                                if (timeLimit.ToLocalTime() > DateTime.Now)
                                {
                                    RunFiveSecondTimer(loop);
                                }
                                else
                                {
                                    // Mins have been reached so lets stop checking every 5 seconds now!
                                    RunThirtySecondTimer(loop);
                                }

                            }
                            else
                            {
                                RunFiveSecondTimer(loop);
                            }
                        });
                    });
                }


                // Each timer fires once; the next one is scheduled only after the load finishes,
                // so loads never overlap. An empty chat keeps the current cadence.
                return false; // return true to repeat counting, false to stop timer
            });
        }

        private void RunThirtySecondTimer(int loop)
        {
            Device.StartTimer(TimeSpan.FromSeconds(30), () =>
            {
                // See if we are on the page to continue the timer 
                if (App.IsChatTimerRunning && loop == chatLoop)
                {
                    // Run the background chat command 
                    Task.Factory.StartNew(async () =>
                    {
                        await vm.ExecuteLoadMessagesCommand();

                        // Perform your delayed UX changes...
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            if (vm.ChatMessages.Count > 0)
                            {
                                // Add 5 minutes to the last sent message
                                var timeLimit = vm.ChatMessages[vm.ChatMessages.Count - 1].Created;

                                timeLimit = timeLimit.AddMinutes(5);

                                // See if we have passed 5 minutes of the last message
                                if (timeLimit.ToLocalTime() > DateTime.Now)
                                {
                                    RunFiveSecondTimer(loop);
                                }
                                else
                                {
                                    // Mins have been reached so lets stop checking every 5 seconds now!
                                    RunThirtySecondTimer(loop);
                                }

                            }
                            else
                            {
                                RunThirtySecondTimer(loop);
                            }
                        });
                    });
                }


                // Returning false makes every pass schedule the next one itself, so the cadence
                // can change between passes.
                return false; // return true to repeat counting, false to stop timer
            });
        }


        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // Resize mode lets the Android keyboard shrink the page so the input row stays
            // visible.
            Xamarin.Forms.Application.Current.On<Xamarin.Forms.PlatformConfiguration.Android>().UseWindowSoftInputModeAdjust(WindowSoftInputModeAdjust.Resize);

            // With no active squad the editor is disabled and no loading or polling starts.
            if (App.ActiveSquad.Guid == null)
            {
                ChatMessage.IsEnabled = false;
            }
            else
            {
                // Load all messages we have on the screen 
                await vm.ExecuteLoadMessagesCommand();

                // Scroll down to the last message 
                ScrollToLastMessage();

                // Start the background timer 
                StartChatTimer();
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            // Clearing the flag makes any pending timer skip its load and not reschedule, ending
            // the loop once the page is hidden; an older loop ends the same way.
            App.IsChatTimerRunning = false;
        }


    }
}

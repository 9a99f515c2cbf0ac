/*
 * Provides a bottom navigation bar whose ActiveButton string marks which of its buttons is
 * highlighted, and whose click handlers open pages. Setting ActiveButton runs a static change
 * callback that matches the string against four fixed names and gives the matching named element
 * the application's AccentSecondary color. Each click handler pushes a new page onto the view's
 * navigation stack.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MelveLia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BottomNavView : ContentView
    {        
        /// <summary>
        /// Binds two-way with a null default, and routes every value change through
        /// OnPropertyChanged.
        /// </summary>
        public static BindableProperty ActiveButtonProperty =
            BindableProperty.Create(nameof(ActiveButton), typeof(string), typeof(BottomNavView), null, BindingMode.TwoWay, null, OnPropertyChanged);

        public string ActiveButton
        {
            get { return (string)GetValue(ActiveButtonProperty); }
            set { SetValue(ActiveButtonProperty, value); }
        }

        /// <summary>
        /// An unmatched string does nothing; "RadioCheck", for example, gives the RadioCheck
        /// element the AccentSecondary resource, which is cast to Color.
        /// </summary>
        private static void OnPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var newValueWithType = newValue.ToString();
            
            switch (newValueWithType)
            {
                case "FunctionCheck":
                    ((BottomNavView)bindable).FunctionCheck.BackgroundColor = (Color)Application.Current.Resources["AccentSecondary"];
                    break;
                case "RadioCheck":
                    ((BottomNavView)bindable).RadioCheck.BackgroundColor = (Color)Application.Current.Resources["AccentSecondary"];
                    break;
                case "SquadChat":
                    ((BottomNavView)bindable).SquadChat.BackgroundColor = (Color)Application.Current.Resources["AccentSecondary"];
                    break;
                case "Resources":
                    ((BottomNavView)bindable).Resources.BackgroundColor = (Color)Application.Current.Resources["AccentSecondary"];
                    break;
            }
        }

        /// <summary>
        /// Creates the named XAML elements that the change callback colors.
        /// </summary>
        public BottomNavView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Every click creates and pushes a fresh page instance.
        /// </summary>
        private void BtnFunctionCheck_Clicked(object sender, EventArgs e)
        {
            Navigation.PushAsync(new FunctionCheckPage());
        }

        private void BtnRadioCheck_Clicked(object sender, EventArgs e)
        {
            Navigation.PushAsync(new RadioCheckPage());
        }

        private void BtnSquadChat_Clicked(object sender, EventArgs e)
        {
            Navigation.PushAsync(new SquadChatPage());
        }

        private void BtnSupport_Clicked(object sender, EventArgs e)
        {
            Navigation.PushAsync(new SupportPage());
        }
    }
}

namespace MelveLia.ViewModels
{
    public class LoginViewModel : BaseViewModel
    {
        public string UserPoolDomain => App.UserPoolDomain;
        public string CodeUrl => UserPoolDomain + "/login?response_type=code&" +
                                 "client_id=YOUR_CLIENT_ID&redirect_uri=melvelia://&state=signedIn";
        public string TokenUrl => UserPoolDomain + "/login?response_type=token&" +
                               "client_id=YOUR_CLIENT_ID&redirect_uri=melvelia://&state=signedIn";
        public string RedirectUri => "melvelia%3A%2F%2F";
        public string ClientId => "YOUR_CLIENT_ID";
    }
}

/*
 * A menu entry pairs one of the eight MenuItemType values with a display title.
 */
namespace MelveLia.Models
{
    public enum MenuItemType
    {
        Home,
        ProfileSettings,
        SquadList,
        InvitationList,
        ResponseTrainingPage,
        DisclaimerPage,
        AppTutorials,
        Logout
    }

    public class MenuItemModel
    {
        public MenuItemType Id { get; set; }
        public string Title { get; set; }
    }
}

/*
 * A squad member's user id and the nickname used within the squad.
 */
namespace MelveLia.Models
{
    public class SquadMemberModel
    {
        public string UserGuid { get; set; }
        public string Nickname { get; set; }
    }
}

/*
 * A squad's id and name, together with its members in an observable collection.
 */
using System.Collections.ObjectModel;

namespace MelveLia.Models
{
    public class InvitationModel
    {
        public string SquadGuid { get; set; }
        public string SquadName { get; set; }
        public ObservableCollection<SquadMemberModel> SquadMembers { get; set; }
    }
}

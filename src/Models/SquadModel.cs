/*
 * A squad's id and name, as the squad endpoints return them.
 */
namespace MelveLia.Models
{
    public class SquadModel
    {
        public string Guid { get; set; }
        public string Name { get; set; }
    }
}

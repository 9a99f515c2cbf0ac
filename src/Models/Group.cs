/*
 * A class with no members.
 */
namespace MelveLia.Models
{
    public class Group
    {
    }
}
